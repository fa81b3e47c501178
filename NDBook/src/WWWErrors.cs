/*
 * Exception types for WWW request failures; WWWCriticalError carries a message, built from the
 * request URL or a fixed note when the request is null.
 */
using System;
using UnityEngine;

class WWWError : Exception
{
}

class WWWContentError : WWWError
{
}

class WWWCriticalError : WWWError
{
    private string msg;
    public WWWCriticalError(WWW p_www)
    {
        msg = string.Format("Critical error when request [{0}]", p_www != null ? p_www.url : "www is null!");
    }

    public WWWCriticalError(string p_msg)
    {
        msg = p_msg;
    }

    public string Msg { get { return msg; } }
}

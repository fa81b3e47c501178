/*
 * Static registry of named functions, each taking one object and returning one, that other code
 * looks up and calls by name.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

public static class EditorConnector
{
    static Dictionary<string, Func<object, object>> m_global_calls = new Dictionary<string, Func<object, object>>();

    public static void RegisterCall(string p_call_name, Func<object, object> p_func)
    {
        // Dictionary.Add throws on a name that is already registered, so each name can be
        // registered only once.
        m_global_calls.Add(p_call_name, p_func);
    }

    public static bool Call(string p_call, object p_param, out object p_result)
    {
        // An unknown name leaves the result null and returns false.
        p_result = null;

        Func<object, object> func;
        bool calleeIsFound = m_global_calls.TryGetValue(p_call, out func);
        if (calleeIsFound)
        {
            p_result = func(p_param);
        }

        return calleeIsFound;
    }

    public static bool CallIsRegistered(string p_call)
    {
        return m_global_calls.ContainsKey(p_call);
    }
}

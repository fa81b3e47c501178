using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// General starup parameters for NDBook books.
/// </summary>
public class NDBookStarupParameters : MonoBehaviour 
{
    /// <summary>
    /// Book bundle file where preloaded book is located.
    /// </summary>
    public String BundlePath;
    
    /// <summary>
    /// List of book's pages 
    /// </summary>
    public List<String> Pages;        
    
    /// <summary>
    /// Reference to book index game object that was preloaded from asset bundle.
    /// </summary>
    public GameObject BookIndexPrefab;

    /// <summary>
    /// Basic book settings.
    /// </summary>
    public BookParameters Parameters;

    /// <summary>
    /// Asset bundle version, monotonically incrementing int32 value.
    /// </summary>
    public Int32 CacheVersion;

    /// <summary>
    /// Statick property that returns the single instance of NDBookStarupParameters, or <b>null</b>
    /// </summary>
    public static NDBookStarupParameters Instance
    {
        // Searches the scene on every read, so cache the result in hot code; null when none
        // exists.
        get 
        {
            UnityEngine.Object result = UnityEngine.Object.FindObjectOfType(typeof(NDBookStarupParameters));
            return result == null ? null : (NDBookStarupParameters)result;
        }
    }
}

/*
 * Builds the app's data folder path from BundleId, either on the SD card or relative;
 * DefaultDataPath picks between them with UseSDCardByDefault.
 */
using UnityEngine;

public class AndroidPlatform : MonoBehaviourSingleton<AndroidPlatform> 
{
    public string BundleId = "com.example.books";

    // True по умолчанию
    public bool UseSDCardByDefault = true;

    // return "default" data path 
    public string DefaultDataPath 
    {
        get { return GetDataPath( UseSDCardByDefault ); }
    }

    // return data path 
    public string GetDataPath(bool p_external)
    {
        // With p_external true the path is "/sdcard/data/" plus the bundle id; with false it is
        // the relative "data/" plus the bundle id.
        return p_external ? string.Format("/sdcard/data/{0}", BundleId) : string.Format("data/{0}", BundleId); ;
    }  
}

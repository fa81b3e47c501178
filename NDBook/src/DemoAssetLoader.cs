/*
 * Loads the platform's book bundle, reads the first page name from its description and loads that
 * page prefab. It then destroys the prefab, unloads the bundle and loads the same page from a
 * fresh load of the bundle. BookBundleName picks the file name for the platform, and GetBundleURL
 * joins it to a base URL for that platform. Start runs as a Unity coroutine and uses that URL with
 * cache version 1 for both loads. Each step is logged, and a failed first download only logs the
 * error.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

class DemoAssetLoader : MonoBehaviour
{
	private string BookBundleName
	{
		get {
            string bundleName = "book.bundle";

            // Platforms not listed keep the default "book.bundle"; the editor and the player of
            // the same OS share one file.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                    bundleName = "book-osx.bundle";
                    break;

                case RuntimePlatform.OSXPlayer:
                    bundleName = "book-osx.bundle";
                    break;

                case RuntimePlatform.WindowsEditor:
                    bundleName = "book-pc.bundle";
                    break;

                case RuntimePlatform.WindowsPlayer:
                    bundleName = "book-pc.bundle";
                    break;

                case RuntimePlatform.Android:
                    bundleName = "book-android.bundle";
                    break;

                case RuntimePlatform.IPhonePlayer:
                    bundleName = "book-ios.bundle";
                    break;
            }

            return bundleName;
		}	
	}

    private string GetBundleURL()
    {
        string bundleUrl = "file://" + Application.dataPath + "/StreamingAssets/";
        if (Application.platform == RuntimePlatform.Android)
        {
            bundleUrl = "jar:file://" + Application.dataPath + "!/assets/";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            bundleUrl = "file://" + Application.dataPath + "/Raw/";
        }

        return bundleUrl + BookBundleName;
    }

	IEnumerator Start ()
	{
        String bundleUrl = GetBundleURL();
        Logs.Log("Attempt to load stremin bundle by URL '{0}'", bundleUrl);
        
        // The version is fixed at 1, so a bundle already cached under this URL is reused instead
        // of downloaded again.
        WWW loader = WWW.LoadFromCacheOrDownload(bundleUrl, 1);
        yield return loader;
        Logs.Log("Loading done");

        if (String.IsNullOrEmpty(loader.error))
        {
            Logs.Log("Loaded.  Attempt to initialize player scene");
            AssetBundle bundle = loader.assetBundle;

            GameObject descGameObject = (GameObject)bundle.Load("Book.Description", typeof(GameObject));
            NDBookDescription desc = descGameObject.GetComponent<NDBookDescription>();
            List<string> pages = desc.Pages;

            yield return new WaitForEndOfFrame();
            // The description must list at least one page; an empty list throws here.
            String page0Name = pages[0];
            Logs.Log("Load '{0}'", page0Name);

            UnityEngine.Object prefab = bundle.Load(page0Name, typeof(GameObject));

            Logs.Log("loaded '{0}'", prefab);
            Logs.Log("PAGE PREFAB IS = {0}", (prefab as GameObject).GetComponent<NDBPage>().PagePrefab);
            
            // Destroying the loaded prefab with allowDestroyingAssets and then calling
            // Unload(true) releases the bundle's loaded objects before the bundle is requested
            // again.
            DestroyImmediate(prefab, true);
            prefab = null;

            Logs.Log("UNLOAD ");
            bundle.Unload(true);

            // The second request uses the same URL and version, so it can be served from the
            // cache; the bundle from this load stays loaded.
            loader = WWW.LoadFromCacheOrDownload(bundleUrl, 1);
            yield return loader;
            Logs.Log("Second Loading done");

            bundle = loader.assetBundle;
            prefab = bundle.Load(page0Name, typeof(GameObject));
            Logs.Log("loaded '{0}'", prefab);
            Logs.Log("PAGE PREFAB IS = {0}", (prefab as GameObject).GetComponent<NDBPage>().PagePrefab);
        }
        else
        {
            Logs.LogW("Fail to loade asset bundle. Error:");
            Logs.LogW(loader.error);
        }
    }
}

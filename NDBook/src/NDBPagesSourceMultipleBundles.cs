using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pages source with one asset bundle per page: the bundle of a page is BundlePath followed by the
/// page's name, and holds the page prefab of that name.
/// </summary>
public class NDBPagesSourceMultipleBundles : MonoBehaviour, INDBPagesSource
{
    public List<String> PageNames;
    public String BundlePath;
    public Int32 CacheVersion;

    /// <summary>
    /// Bundle of every prefab handed out, unloaded when the prefab is given back.
    /// </summary>
    private Dictionary<GameObject, AssetBundle> m_bundles = new Dictionary<GameObject, AssetBundle>();

    public int PagesCount
    {
        get { return PageNames == null ? 0 : PageNames.Count; }
    }

    /// <summary>
    /// A bundle that fails to load is logged and the callback is not called.
    /// </summary>
    public IEnumerator AcquirePagePrefabRoutine(int p_page_index, Action<GameObject> p_callback)
    {
        string pageName = PageNames[p_page_index];
        string url = BundlePath + pageName;

        WWW loader = Utils.RequestWWWAssetBundle(url, CacheVersion);
        yield return loader;

        if (!string.IsNullOrEmpty(loader.error))
        {
            Logs.LogE("Fail to load page [{0}] bundle by URL '{1}'. Error: {2}", p_page_index, url, loader.error);
            yield break;
        }

        AssetBundle bundle = loader.assetBundle;
        GameObject prefab = bundle == null ? null : bundle.Load(pageName, typeof(GameObject)) as GameObject;
        loader.Dispose();

        if (prefab == null)
        {
            Logs.LogE("Bundle '{0}' does not contain page '{1}'", url, pageName);
            yield break;
        }

        m_bundles[prefab] = bundle;
        p_callback(prefab);
    }

    public void ReleasePrefab(GameObject p_prefab)
    {
        AssetBundle bundle;
        if (p_prefab != null && m_bundles.TryGetValue(p_prefab, out bundle))
        {
            m_bundles.Remove(p_prefab);
            bundle.Unload(true);
        }
    }
}

/*
 * Loads asset bundles through WWWManager and hands each one to loader objects that carry the
 * callbacks for one request. RunLoaders serves a loader from a cache of finished bundles keyed by
 * lowercased path, attaches it to an earlier loader still waiting on the same path, or starts a
 * new request. When a request finishes, its result, error or progress goes to the loader that
 * started it and to every loader attached to that loader. Each batch is stored, and Update polls
 * the batches every frame to run a batch's handler once all its loaders are loaded or failed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Holds one request's path and callback and records at most one bundle plus a failure flag, which
/// the manager's batch polling reads.
/// </summary>
internal class AssetBundleLoader
{
    private string bundlePath;
    private System.Action<AssetBundle> loadedHandler;
    private AssetBundle assetBundle;
    private bool isFailed;

    public AssetBundleLoader(string path, System.Action<AssetBundle> handler)
    {
        bundlePath = path;
        loadedHandler = handler;
    }

    public string Path {
        get { return bundlePath; }
    }

    /// <summary>
    /// While no bundle is held, the bundle is stored and the handler is called. After a bundle is
    /// held, later calls only log, so the handler sees a bundle once.
    /// </summary>
    public void RaiseLoaded(AssetBundle bundle)
    {
        if (assetBundle != null)
        {
            Logs.LogE("Asset '{0}' already loaded ! ", bundlePath);
        }
        else
        {
            assetBundle = bundle;
            loadedHandler(assetBundle);
        }
    }

    public event System.Action<float> OnProgress;
    public void RaiseProgress(float p_progress)
    {
        if (OnProgress != null)
        {
            OnProgress(p_progress);
        }
    }

    public event System.Action<string> OnWWWError;
    /// <summary>
    /// The loader is marked failed whether or not anything listens. The return value tells the
    /// manager whether this loader handled the error.
    /// </summary>
    public bool RaiseWWWError(string p_text)
    {
        isFailed = true;
        bool has_error_handler = OnWWWError != null;
        if (has_error_handler)
        {
            OnWWWError(p_text);
        }
        return has_error_handler;
    }

    public AssetBundle Bundle
    {
        get { return assetBundle; }
    }

    public bool IsLoaded
    {
        get { return Bundle != null; }
    }

    /// <summary>
    /// Set once the download failed; the loader then waits for no bundle.
    /// </summary>
    public bool IsFailed
    {
        get { return isFailed; }
    }
}

internal class AssetBundleManager : MonoBehaviour
{
    /// <summary>
    /// A batch of loaders passed to RunLoaders together with the handler to call once every one of
    /// them has a bundle or has failed.
    /// </summary>
    private class LoadersEntry
    {
        public AssetBundleLoader[] Loaders;
        public System.Action Handler;
        public LoadersEntry(AssetBundleLoader[] loaders, System.Action handler)
        {
            Loaders = loaders;
            Handler = handler;
        }

        /// <summary>
        /// A failed loader counts as finished, so a failed download does not hold up the batch
        /// handler.
        /// </summary>
        public bool IsDone
        {
            get
            {
                foreach (AssetBundleLoader l in Loaders)
                {
                    if (!l.IsLoaded && !l.IsFailed)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }

    public delegate void AssetLoadedHandler(AssetBundle p_asset_bundle);

    public enum AssetsServerType
    {
        LocalServer, RemoteServer, FileSystem, WWWDefault
    }

    /// <summary>
    /// WWWServerType maps this value to a WWWManager server type, and WWWDefault uses WWWManager's
    /// default server.
    /// </summary>
    public AssetsServerType AssetsServer = AssetsServerType.WWWDefault;
    /// <summary>
    /// When this path is not empty, it is joined to each loader path with a slash to build the
    /// request URL.
    /// </summary>
    public string BundlesPath = string.Empty;

    /// <summary>
    /// Holds finished bundles keyed by lowercased loader path. Entries are only ever added here, so
    /// a later loader for the same path is served from this cache.
    /// </summary>
    private Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();
    private List<LoadersEntry> loadersEntries = new List<LoadersEntry>();
    /// <summary>
    /// Maps the loader that started a request to the loaders that joined it. The entry is removed
    /// when that request completes or fails.
    /// </summary>
    private Dictionary<AssetBundleLoader, List<AssetBundleLoader>> associatedLoaders = new Dictionary<AssetBundleLoader, List<AssetBundleLoader>>();

    private static AssetBundleManager instance = null;
    /// <summary>
    /// While no instance is cached, each access searches the scene again, logs a warning if nothing
    /// is found, and returns null.
    /// </summary>
    public static AssetBundleManager Instance {
        get {
            if (instance == null) {
                var s = FindObjectOfType (typeof(AssetBundleManager));
                if (s == null) {
                    Logs.LogW ("There is no GameObject with AssetBundleManager component within scene");
                }
                else {
                    instance = s as AssetBundleManager;
                }
            }
            return instance;
        }
    }

    public string RootBundlesPath
    {
        get
        {
            return WWWManager.Instance.MakeUrl(BundlesPath, WWWServerType);
        }
    }

    /// <summary>
    /// An empty batch runs its handler at once and is not stored.
    /// </summary>
    public void RunLoaders(AssetBundleLoader[] loaders, System.Action handler)
    {
        if (loaders.Length == 0)
        {
            if (handler != null)
            {
                handler();
            }
            return;
        }
        
        // The first pass only checks whether two loaders in this batch share a path, ignoring
        // case. If they do, linked_loaders collects the loaders that start requests, so a later
        // duplicate in the same batch can join one of them. The batch itself is not stored until
        // the end, so FindPendingLoader could not find those loaders any other way.
        List<AssetBundleLoader> linked_loaders = null;
        foreach (AssetBundleLoader loader1 in loaders)
        {
            foreach (AssetBundleLoader loader2 in loaders)
            {
                if (loader1 == loader2)
                {
                    continue;
                }
                if (loader1.Path.ToLower() == loader2.Path.ToLower())
                {
                    linked_loaders = new List<AssetBundleLoader>();
                    break;
                }
            }
            if (linked_loaders != null)
            {
                break;
            }
        }
        
        foreach (AssetBundleLoader l in loaders)
        {
            string asset_path = l.Path.ToLower();

            AssetBundle b = null;
            // A cached bundle is handed over at once, so that loader's handler runs before
            // RunLoaders returns.
            if (assetBundles.TryGetValue(asset_path, out b))
            {
                l.RaiseLoaded(b);
            }
            else
            {
                // A loader not yet loaded for this path, found in this batch or in an earlier
                // batch, means a request is in flight; join it instead of fetching twice.
                AssetBundleLoader pending_loader = FindPendingLoader(asset_path, linked_loaders);
                if (pending_loader != null)
                {
                    AssociateLoaders(pending_loader, l);
                }
                else
                {
                    // Example: BundlesPath "bundles" and path "Book1" request "bundles/Book1"
                    // through MakeUrl.
                    string url = string.IsNullOrEmpty(BundlesPath)
                        ? WWWManager.Instance.MakeUrl(l.Path, WWWServerType)
                        : WWWManager.Instance.MakeUrl(string.Format("{0}/{1}", BundlesPath, l.Path), WWWServerType);
                    // Each iteration gets its own copy of the loader, so every callback reports to
                    // the loader that started its request.
                    AssetBundleLoader currentLoader = l;
                    WWWManager.Instance.RunUrlRequest(url,
                    delegate(WWW p_www)
                    {
                        // A failed download goes to the error handlers of the loaders waiting on
                        // it; only when none has one does it go on to the content error below.
                        if (p_www.error != null && RaiseWWWError(currentLoader, p_www.error))
                        {
                            return;
                        }
                        // The bundle is marked to survive scene loads and cached before the
                        // loaders are told, so a loader run from a loaded handler finds it in the
                        // cache.
                        AssetBundle new_bundle = WWWResult.AsAssetBundle(p_www);
                        {
                            DontDestroyOnLoad(new_bundle);
                            assetBundles.Add(asset_path, new_bundle);
                        }
                        RaiseLoaded(currentLoader, new_bundle);
                    },
                    null,
                    delegate(float p_progress)
                    {
                        RaiseProgress(currentLoader, p_progress);
                    });

                    if (linked_loaders != null)
                    {
                        linked_loaders.Add(l);
                    }
                }
            }
        }
        
        // Every batch is remembered, with or without a handler, so later batches can find its
        // pending loaders to join.
        loadersEntries.Add(new LoadersEntry(loaders, handler));
    }

    public void RunLoader(AssetBundleLoader loader)
    {
        RunLoaders(new AssetBundleLoader[] { loader }, null);
    }

    /// <summary>
    /// Completion is polled each frame: a batch's handler, if any, runs on the first frame after all
    /// its loaders hold bundles or have failed, and the batch is then dropped.
    /// </summary>
    public void Update()
    {
        loadersEntries.RemoveAll((LoadersEntry entry) =>
        {
            bool isDone = entry.IsDone;
            if (isDone && entry.Handler != null)
            {
                entry.Handler();
            }
            return isDone;
        });
    }

///////////    Privates   ////////////////////

    private void AssociateLoaders(AssetBundleLoader ownerLoader, AssetBundleLoader waitingLoader)
    {
        // The waiting list is created the first time a loader joins.
        List<AssetBundleLoader> list = null;
        if (!associatedLoaders.TryGetValue(ownerLoader, out list))
        {
            list = new List<AssetBundleLoader>();
            associatedLoaders.Add(ownerLoader, list);
        }
        
        list.Add(waitingLoader);
    }

    /// <summary>
    /// The loader that started the request is told first, then the waiting loaders. The association
    /// is then dropped so the result is not delivered again.
    /// </summary>
    private void RaiseLoaded(AssetBundleLoader loader, AssetBundle bundle)
    {
        loader.RaiseLoaded(bundle);
        
        List<AssetBundleLoader> list = null;
        if (associatedLoaders.TryGetValue(loader, out list))
        {
            foreach (AssetBundleLoader l in list)
            {
                l.RaiseLoaded(bundle);
            }
            associatedLoaders.Remove(loader);
        }
    }

    /// <summary>
    /// Returns true when the loader or one of the loaders waiting on it handled the error.
    /// </summary>
    private bool RaiseWWWError(AssetBundleLoader loader, string text)
    {
        bool handled = loader.RaiseWWWError(text);

        List<AssetBundleLoader> list = null;
        if (associatedLoaders.TryGetValue(loader, out list))
        {
            foreach (AssetBundleLoader l in list)
            {
                // The call comes before the || so every waiting loader is told and marked failed,
                // even after an earlier loader handled the error.
                handled = l.RaiseWWWError(text) || handled;
            }
            associatedLoaders.Remove(loader);
        }
        return handled;
    }

    /// <summary>
    /// The association is kept here, because progress arrives before the final result or error that
    /// removes it.
    /// </summary>
    private void RaiseProgress(AssetBundleLoader loader, float progress)
    {
        loader.RaiseProgress(progress);

        List<AssetBundleLoader> list = null;
        if (associatedLoaders.TryGetValue(loader, out list))
        {
            foreach (AssetBundleLoader l in list)
            {
                l.RaiseProgress(progress);
            }
        }
    }

    /// <summary>
    /// The caller must pass an already lowercased path. Loaders that started requests in the
    /// current batch are checked first, and then every stored batch. Failed loaders are skipped
    /// only in stored batches, so a path whose earlier request failed is requested again.
    /// </summary>
    private AssetBundleLoader FindPendingLoader(string bundlePath, IEnumerable<AssetBundleLoader> additionalLoaders)
    {
        if (additionalLoaders != null)
        {
            foreach (AssetBundleLoader l in additionalLoaders)
            {
                if (!l.IsLoaded && l.Path.ToLower() == bundlePath)
                {
                    return l;
                }
            }
        }

        foreach (LoadersEntry le in loadersEntries)
        {
            foreach (AssetBundleLoader l in le.Loaders)
            {
                if (!l.IsLoaded && !l.IsFailed && l.Path.ToLower() == bundlePath)
                {
                    return l;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The starting value is overwritten in every case. WWWDefault falls to the default branch and
    /// asks WWWManager for its default server.
    /// </summary>
    private WWWManager.ServerType WWWServerType
    {
        get
        {
            WWWManager.ServerType r = WWWManager.ServerType.LocalServer;
            switch (AssetsServer)
            {
                case AssetsServerType.LocalServer:
                    r = WWWManager.ServerType.LocalServer;
                    break;
                case AssetsServerType.RemoteServer:
                    r = WWWManager.ServerType.RemoteServer;
                    break;
                case AssetsServerType.FileSystem:
                    r = WWWManager.ServerType.LocalFileSystem;
                    break;
                default:
                    r = WWWManager.Instance.DefaultServer;
                    break;
            }
            return r;
        }
    }
}

/*
 * Starts Unity WWW downloads for WWWRequest objects and polls them each frame from Update.
 * RequestInternal turns a request's parameters into a POST form or a GET query and records the
 * request as pending. ProcessSingleRequest then raises progress or completion and reports when the
 * entry can be dropped. NotifyMany groups requests into packs whose handler runs once all of them
 * report IsDone.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;


sealed class WWWManager : MonoBehaviour
{
    private class WWWEntry
    {
        public WWWRequest request;
        public WWW www;

        public WWWEntry(WWWRequest req, WWW wwwObj)
        {
            this.request = req;
            this.www = wwwObj;
        }
    }

    private class WWWEntryPack
    {
        public Action handler;
        public List<WWWEntry> entries = new List<WWWEntry>();
    }

    public GameObject OnCriticalError;
    public string LocalServerURL = "http://www.localserver/game";
    public string RemoteServerURL = "http://remoteserver/game";
    public string LocalFileSystemPath = "../App/WebResources";
    
    public ServerType DefaultServer = ServerType.LocalFileSystem;
    public enum ServerType { LocalServer, RemoteServer, LocalFileSystem }

    /// <summary>
    /// Pending requests with their WWW; Update removes each entry once ProcessSingleRequest returns
    /// true.
    /// </summary>
    private List<WWWEntry> requests = new List<WWWEntry>();
    private List<WWWEntryPack> requestsPacks = new List<WWWEntryPack>();

    static WWWManager instance = null;
    /// <summary>
    /// Finds the component in the scene and caches it. If there is none, it logs a warning, returns
    /// null and searches again on the next access.
    /// </summary>
    public static WWWManager Instance
    {
        get
        {
            if (instance == null)
            {
                UnityEngine.Object foundObject = UnityEngine.Object.FindObjectOfType(typeof(WWWManager));
                if (foundObject == null)
                {
                    Logs.LogW("There is no GameObject with WWWManager component in scene");
                }
                else
                {
                    instance = foundObject as WWWManager;
                }
            }
            return instance;
        }
    }

    private WWWEntry EntryOfRequest(WWWRequest request)
    {
        return requests.Find(e => e.request == request);
    }

    public static string Url(string path) { return Instance.MakeUrl(path); }

    public string MakeUrl(string path, ServerType serverType)
    {
        var baseUrl = string.Empty;
        switch (serverType)
        {
            case ServerType.LocalServer: 
                baseUrl = LocalServerURL;
                break;
            case ServerType.RemoteServer:
                baseUrl = RemoteServerURL;
                break;
            case ServerType.LocalFileSystem:
                var appDataPath = Application.isEditor ? Application.dataPath : Application.persistentDataPath;
                if (!appDataPath.StartsWith("/"))
                    appDataPath = "/" + appDataPath;
                if (Application.isWebPlayer)
                    baseUrl = appDataPath + "/" + LocalFileSystemPath;
                else
                    baseUrl = "file://" + appDataPath + "/" + LocalFileSystemPath;
                break;
        }

        // A null or empty path returns the base alone; otherwise the two are joined with a slash.
        return string.IsNullOrEmpty(path) ? baseUrl : baseUrl + "/" + path;
    }

    public string MakeUrl(string url)
    {
        return MakeUrl(url, DefaultServer);
    }

    public void Run(WWWRequest request)
    {
        RequestInternal(request);
    }

    /// <summary>
    /// When there is no error handler, the request is flagged IsCriticalContent instead.
    /// </summary>
    public WWWRequest RunUrlRequest( string url, Action<WWW> onDone, Action<WWW> onError, Action<float> onProgress )
    {
        var req = new WWWRequest( url );
        req.OnDone += onDone;
        if (onError != null)
            req.OnError += onError;
        else
            req.IsCriticalContent = true;

        if (onProgress != null)
            req.OnProgress += onProgress;

        Run( req );
        return req;
    }

    /// <summary>
    /// Requests already pending reuse their entry, and new unfinished ones are started. Finished or
    /// null requests are left out, so a pack that ends up empty fires its handler on the next
    /// Update.
    /// </summary>
    public void NotifyMany( WWWRequest[] requests, Action doneNotify )
    {
        var pack = new WWWEntryPack();
        pack.handler = doneNotify;
        foreach (var req in requests)
        {
            if (req == null)
                continue;
            var ent = EntryOfRequest(req);
            if (ent == null && !req.IsDone)
                ent = RequestInternal(req);
            if (ent != null)
                pack.entries.Add(ent);
        }

        requestsPacks.Add(pack);
    }
    
    public WWW[] GetActiveWWW()
    {
        var r = new WWW[requests.Count];
        for (int i=0; i<requests.Count; i++)
        {
            r[i] = requests[i].www;
        }
        return r;
    }

    /// <summary>
    /// Returns null and tracks nothing when binary data comes without POST.
    /// </summary>
    private WWWEntry RequestInternal(WWWRequest request)
    {
        var url = request.Url;
        WWWForm wwwData = null;
        if (request.ParametersMethod == WWWRequest.ParametersMethodType.Post)
        {
            // A POST without parameters builds no form, so new WWW(url) issues a plain GET; binary
            // fields use their key as the file name.
            if (request.Parameters.Count > 0 || request.BinaryParameters.Count > 0)
            {
                wwwData = new WWWForm();
                foreach (var kvp in request.Parameters)
                    wwwData.AddField(kvp.Key, kvp.Value);

                foreach (var kvp in request.BinaryParameters)
                    wwwData.AddBinaryData(kvp.Key, kvp.Value, kvp.Key);
            }
        }
        else
        {
            if (request.BinaryParameters.Count > 0)
            {
                Logs.LogE("Binary data passed to request [{0}], but method is not POST!", request.Url);
                return null;
            }
            StringBuilder sb = new StringBuilder();
            bool isFirst = true;
            foreach (var kvp in request.Parameters)
            {
                if (isFirst == false)
                    sb.AppendFormat("&{0}={1}", EncodeURL(kvp.Key), EncodeURL(kvp.Value));
                else
                {
                    isFirst = false;
                    sb.AppendFormat("{0}={1}", EncodeURL(kvp.Key), EncodeURL(kvp.Value));
                }
            }

            // The query is appended even when empty, so "a/b" becomes "a/b?", while q = "a b" and
            // n = "1" give "a/b?q=a%20b&n=1".
            url = string.Format("{0}?{1}", url, sb.ToString());
        }

        var www = wwwData == null ? new WWW(url) : new WWW(url, wwwData);
        var entry = new WWWEntry(request, www);
        requests.Add(entry);
        return entry;
    }

    private static string EncodeURL(string text)
    {
        return Uri.EscapeDataString(text);
    }

    /// <summary>
    /// Returns whether to drop the entry: after completion, or after a content error or any other
    /// handler error, even mid-download.
    /// </summary>
    bool ProcessSingleRequest(WWWEntry entry)
    {
        var isDone = entry.www.isDone;
        try
        {
            if (isDone)
                entry.request.RaiseOnDone(entry.www);
            else
                entry.request.RaiseOnProgress(entry.www.progress);
        }
        catch (WWWCriticalError ex)
        {
            // isDone keeps its value, so a finished entry is removed while one that threw during a
            // progress report stays pending.
            if (OnCriticalError != null)
                OnCriticalError.SendMessage("DoAction", ex.Msg);
            else
                Logs.LogE("There is WWW [{0}] Critical error [{1}]", entry.www.url, ex.Msg);
        }
        catch (WWWContentError)
        {
            Logs.Log("WWW Request is Done with content error [{0}]", entry.www.url);
            isDone = true;
        }
        catch (Exception ex)
        {
            Logs.LogW("WARNING: There is Exception [{2}] within request handler [{0}], exception msg: [{1}], stack:", entry.www.url, ex.ToString(), ex.GetType());
            Logs.Log(ex.StackTrace);
            isDone = true;
        }

        return isDone;
    }

    /// <summary>
    /// The pack is done only when every request reports IsDone. The first unfinished request stops
    /// the scan, and an empty pack counts as done.
    /// </summary>
    bool ProcessPack(WWWEntryPack pack)
    {
        var allDone = true;
        foreach (var ent in pack.entries)
        {
            allDone = allDone && ent.request.IsDone;
            if (allDone == false)
                break;
        }

        // The pack is removed once done, even when it has no handler.
        if (allDone == true && pack.handler != null)
            pack.handler();

        return allDone;
    }

    /// <summary>
    /// RemoveAll calls the predicate once per element, so each pending request and pack is
    /// processed once per frame.
    /// </summary>
    void Update()
    {
        if (requests.Count > 0)
            requests.RemoveAll(ProcessSingleRequest);
        
        if( requestsPacks.Count > 0 )
            requestsPacks.RemoveAll(ProcessPack);
    }
}

// Part of the Unity stand-in: assets and downloads. TextAsset; AssetBundle and Resources handing out
// the assets the host registered as the editor would have built them; WWW reading file:// URLs from
// disk and asking http:// servers (GET, or POST with a WWWForm) for real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string m_text;

        public TextAsset() : this(string.Empty) { }

        public TextAsset(string p_text) { m_text = p_text ?? string.Empty; }

        public string text { get { return m_text; } }
        /// <summary>
        /// This stub re-encodes text as UTF-8 to get the bytes, whereas Unity's TextAsset.bytes
        /// returns the asset file's raw bytes, binary content included.
        /// </summary>
        public byte[] bytes { get { return Encoding.UTF8.GetBytes(m_text); } }
    }

    public sealed class AssetBundle : Object
    {
        internal Object[] m_assets = new Object[0];

        public Object Load(string p_name) { return Load(p_name, typeof(Object)); }

        public Object Load(string p_name, Type p_type)
        {
            if (m_destroyed) return null;
            foreach (Object asset in m_assets)
            {
                if (!IsDead(asset) && asset.name == p_name && p_type.IsInstanceOfType(asset)) return asset;
            }
            return null;
        }

        /// <summary>Unloads the bundle; with true the assets loaded from it are destroyed as well.</summary>
        public void Unload(bool p_unload_all_loaded_objects)
        {
            if (p_unload_all_loaded_objects)
            {
                foreach (Object asset in m_assets) DestroyImmediate(asset, true);
            }
            m_destroyed = true;
        }
    }

    public static class Resources
    {
        public static Object Load(string p_path)
        {
            Object asset;
            return UnityHost.s_resources.TryGetValue(p_path, out asset) && !Object.IsDead(asset) ? asset : null;
        }

        public static Object Load(string p_path, Type p_type)
        {
            Object asset = Load(p_path);
            return asset != null && p_type.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        readonly List<Tuple<string, byte[], string, string>> m_files = new List<Tuple<string, byte[], string, string>>();
        readonly string m_boundary = "----UnityStandInBoundary" + Guid.NewGuid().ToString("N");

        public void AddField(string p_name, string p_value) { m_fields.Add(new KeyValuePair<string, string>(p_name, p_value ?? string.Empty)); }

        public void AddField(string p_name, int p_value) { AddField(p_name, p_value.ToString()); }

        public void AddBinaryData(string p_name, byte[] p_data, string p_file_name) { AddBinaryData(p_name, p_data, p_file_name, null); }

        public void AddBinaryData(string p_name, byte[] p_data, string p_file_name, string p_mime_type)
        {
            m_files.Add(Tuple.Create(p_name, p_data ?? new byte[0], p_file_name ?? p_name, p_mime_type ?? "application/octet-stream"));
        }

        /// <summary>Fields only are sent url-encoded; with binary data the form is multipart.</summary>
        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                result["Content-Type"] = m_files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=" + m_boundary;
                return result;
            }
        }

        public byte[] data
        {
            get
            {
                if (m_files.Count == 0)
                {
                    List<string> pairs = new List<string>();
                    foreach (KeyValuePair<string, string> f in m_fields) pairs.Add(Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value));
                    return Encoding.UTF8.GetBytes(string.Join("&", pairs.ToArray()));
                }
                MemoryStream body = new MemoryStream();
                foreach (KeyValuePair<string, string> f in m_fields)
                {
                    Write(body, "--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
                }
                foreach (Tuple<string, byte[], string, string> f in m_files)
                {
                    Write(body, "--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\nContent-Type: " + f.Item4 + "\r\n\r\n");
                    body.Write(f.Item2, 0, f.Item2.Length);
                    Write(body, "\r\n");
                }
                Write(body, "--" + m_boundary + "--\r\n");
                return body.ToArray();
            }
        }

        static void Write(Stream p_stream, string p_text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(p_text);
            p_stream.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>A download. It is done at the earliest in the frame after it was made, like Unity's.</summary>
    public sealed class WWW : IDisposable
    {
        /// <summary>
        /// A request here gives up after 30 seconds and reports the failure as its error, while
        /// Unity's WWW has no timeout of its own.
        /// </summary>
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly string m_url;
        readonly int m_frame;
        string m_file_path;
        byte[] m_bytes;
        string m_error;
        Task<Tuple<byte[], string>> m_request;
        AssetBundle m_bundle;

        public WWW(string p_url) : this(p_url, (WWWForm)null) { }

        public WWW(string p_url, WWWForm p_form)
        {
            m_url = p_url ?? string.Empty;
            m_frame = Time.frameCount;
            if (m_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                m_file_path = Uri.UnescapeDataString(m_url.Substring("file://".Length));
                if (File.Exists(m_file_path)) m_bytes = File.ReadAllBytes(m_file_path);
                else m_error = "Couldn't open file " + m_file_path;
            }
            else if (m_url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || m_url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                m_request = Request(m_url, p_form);
            }
            else
            {
                m_error = "<url> malformed";
            }
        }

        static async Task<Tuple<byte[], string>> Request(string p_url, WWWForm p_form)
        {
            try
            {
                HttpResponseMessage response;
                if (p_form == null)
                {
                    response = await s_client.GetAsync(p_url).ConfigureAwait(false);
                }
                else
                {
                    ByteArrayContent content = new ByteArrayContent(p_form.data);
                    content.Headers.TryAddWithoutValidation("Content-Type", p_form.headers["Content-Type"]);
                    response = await s_client.PostAsync(p_url, content).ConfigureAwait(false);
                }
                byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                string error = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
                return Tuple.Create(body, error);
            }
            catch (Exception e)
            {
                return Tuple.Create((byte[])null, e.InnerException != null ? e.InnerException.Message : e.Message);
            }
        }

        /// <summary>
        /// The version is ignored and nothing is cached in this stub: each call makes a plain WWW,
        /// while Unity keeps a downloaded bundle in its cache under that version and reuses it.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string p_url, int p_version) { return new WWW(p_url); }

        public string url { get { return m_url; } }

        public bool isDone
        {
            get
            {
                if (Time.frameCount <= m_frame) return false;
                if (m_request != null)
                {
                    if (!m_request.IsCompleted) return false;
                    m_bytes = m_request.Result.Item1;
                    m_error = m_request.Result.Item2;
                    m_request = null;
                }
                return true;
            }
        }

        /// <summary>
        /// Progress jumps straight from 0 to 1 here, whereas Unity's WWW reports the fraction
        /// downloaded so far.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }

        public string error { get { return isDone ? m_error : null; } }

        public byte[] bytes { get { return isDone && m_bytes != null ? m_bytes : new byte[0]; } }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public Texture2D texture { get { return Texture2D.FromPNG(bytes); } }

        /// <summary>The clip of Ogg Vorbis data, its length read from the stream; null for other data.</summary>
        public AudioClip audioClip
        {
            get
            {
                byte[] data = bytes;
                if (data.Length < 64 || Encoding.ASCII.GetString(data, 0, 4) != "OggS") return null;
                int rate = BitConverter.ToInt32(data, 27 + data[26] + 12);
                long granule = 0;
                for (int i = data.Length - 27; i >= 0; i--)
                {
                    if (data[i] == 'O' && data[i + 1] == 'g' && data[i + 2] == 'g' && data[i + 3] == 'S')
                    {
                        granule = BitConverter.ToInt64(data, i + 6);
                        break;
                    }
                }
                return rate > 0 ? UnityHost.NewAudioClip(Path.GetFileNameWithoutExtension(m_url), (float)granule / rate) : null;
            }
        }

        /// <summary>The bundle registered for the downloaded file; null (with an error logged) when the
        /// data is no bundle.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (m_bundle != null || !isDone || m_error != null) return m_bundle;
                Func<Object[]> assets;
                if (m_file_path == null || !UnityHost.s_bundles.TryGetValue(Path.GetFullPath(m_file_path), out assets))
                {
                    Debug.LogError(string.Format("The asset bundle '{0}' can't be loaded because it was not built as one.", m_url));
                    return null;
                }
                m_bundle = new AssetBundle { name = Path.GetFileName(m_file_path), m_assets = assets() };
                return m_bundle;
            }
        }

        /// <summary>
        /// Only the downloaded bytes are dropped and an HTTP request already under way is not
        /// cancelled, whereas Unity's Dispose aborts a running download.
        /// </summary>
        public void Dispose() { m_bytes = null; }
    }
}

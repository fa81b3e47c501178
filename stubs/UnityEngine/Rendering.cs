// Part of the Unity stand-in: cameras (orthographic and perspective projection against the screen),
// renderers with their bounds, meshes, materials, shaders and textures. Nothing is drawn: Render
// draws nothing, but textures keep their pixels and EncodeToPNG writes a real PNG of them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Camera, renderer, mesh, material and texture classes that keep their state without drawing.
    /// A camera maps screen points to rays, and world points back to screen points, from its
    /// transform, its pixelRect (the whole Screen until one is set) and either orthographicSize or
    /// fieldOfView. Renderers report world bounds by transforming all eight corners of a local box.
    /// RenderTexture.GetTemporary hands back a released texture of equal width, height and depth
    /// before making a new one.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask = -1;
        public float depth;
        public RenderTexture targetTexture;
        [SerializeField] internal bool m_has_pixel_rect;
        [SerializeField] internal Rect m_pixel_rect;

        public bool isOrthoGraphic { get { return orthographic; } set { orthographic = value; } }

        public Rect pixelRect
        {
            get { return m_has_pixel_rect ? m_pixel_rect : new Rect(0, 0, Screen.width, Screen.height); }
            set { m_has_pixel_rect = true; m_pixel_rect = value; }
        }

        public float pixelWidth { get { return targetTexture != null ? targetTexture.width : pixelRect.width; } }
        public float pixelHeight { get { return targetTexture != null ? targetTexture.height : pixelRect.height; } }
        public float aspect { get { return pixelHeight == 0f ? 1f : pixelWidth / pixelHeight; } }

        /// <summary>The first enabled camera of an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.LiveComponents<Camera>())
                {
                    if (c.m_game_object.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        public void CopyFrom(Camera p_other)
        {
            orthographic = p_other.orthographic;
            orthographicSize = p_other.orthographicSize;
            fieldOfView = p_other.fieldOfView;
            nearClipPlane = p_other.nearClipPlane;
            farClipPlane = p_other.farClipPlane;
            backgroundColor = p_other.backgroundColor;
            cullingMask = p_other.cullingMask;
            depth = p_other.depth;
            targetTexture = p_other.targetTexture;
            m_has_pixel_rect = p_other.m_has_pixel_rect;
            m_pixel_rect = p_other.m_pixel_rect;
            transform.position = p_other.transform.position;
            transform.rotation = p_other.transform.rotation;
        }

        /// <summary>Renders nothing: the stand-in has no renderer.</summary>
        public void Render() { }

        float HalfHeightAt(float p_depth)
        {
            return orthographic ? orthographicSize : p_depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Ray ScreenPointToRay(Vector3 p_position)
        {
            Rect px = pixelRect;
            float nx = (p_position.x - px.x) / px.width * 2f - 1f;
            float ny = (p_position.y - px.y) / px.height * 2f - 1f;
            Quaternion rot = transform.rotation;
            Vector3 pos = transform.position;
            if (orthographic)
            {
                Vector3 local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
                return new Ray(pos + rot * local, rot * Vector3.forward);
            }
            float half = HalfHeightAt(1f);
            Vector3 dir = new Vector3(nx * half * aspect, ny * half, 1f);
            return new Ray(pos + rot * (dir * nearClipPlane), rot * dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 p_position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p_position - transform.position);
            float half = HalfHeightAt(local.z);
            Rect px = pixelRect;
            float nx = half == 0f ? 0f : local.x / (half * aspect);
            float ny = half == 0f ? 0f : local.y / half;
            return new Vector3(px.x + (nx + 1f) * 0.5f * px.width, px.y + (ny + 1f) * 0.5f * px.height, local.z);
        }
    }

    public class Renderer : Component
    {
        [SerializeField] internal bool m_enabled = true;
        [SerializeField] internal Material m_material;
        [NonSerialized] bool m_material_is_own;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

        public Material sharedMaterial { get { return m_material; } set { m_material = value; m_material_is_own = false; } }

        /// <summary>Like Unity, the first read gives this renderer its own copy of a shared material.</summary>
        public Material material
        {
            get
            {
                if (m_material == null) m_material = new Material((Shader)null);
                else if (!m_material_is_own) m_material = new Material(m_material) { name = m_material.name + " (Instance)" };
                m_material_is_own = true;
                return m_material;
            }
            set { m_material = value; m_material_is_own = true; }
        }

        /// <summary>
        /// Here visibility only means enabled on an active object; in Unity, isVisible is true only
        /// when some camera actually rendered the renderer.
        /// </summary>
        public bool isVisible { get { return m_enabled && m_game_object.activeInHierarchy; } }

        /// <summary>World-space box of what the renderer draws.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        internal static Bounds TransformBounds(Bounds p_local, Matrix4x4 p_matrix)
        {
            Vector3 min = p_local.min, max = p_local.max;
            Bounds result = new Bounds(p_matrix.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                result.Encapsulate(p_matrix.MultiplyPoint3x4(corner));
            }
            return result;
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null) return base.bounds;
                return TransformBounds(mesh.bounds, transform.localToWorldMatrix);
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] internal Mesh m_mesh;
        [NonSerialized] bool m_mesh_is_own;

        public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; m_mesh_is_own = false; } }

        /// <summary>Like Unity, the first read gives this filter its own copy of a shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_mesh == null) m_mesh = new Mesh();
                else if (!m_mesh_is_own) m_mesh = (Mesh)Object.Instantiate(m_mesh);
                m_mesh_is_own = true;
                return m_mesh;
            }
            set { m_mesh = value; m_mesh_is_own = true; }
        }
    }

    public sealed class Mesh : Object
    {
        [SerializeField] internal Vector3[] m_vertices = new Vector3[0];
        [SerializeField] internal Vector2[] m_uv = new Vector2[0];
        [SerializeField] internal int[] m_triangles = new int[0];
        [SerializeField] internal Bounds m_bounds;

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_uv.Clone(); }
            set { m_uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])m_triangles.Clone(); }
            // No index check here; Unity rejects a triangle array whose indices point past the
            // vertex array.
            set { m_triangles = value == null ? new int[0] : (int[])value.Clone(); }
        }

        public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            m_uv = new Vector2[0];
            m_triangles = new int[0];
            m_bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                m_bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices) b.Encapsulate(v);
            m_bounds = b;
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader carrying the given name, even for unknown names, whereas
        /// Unity's Shader.Find returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string p_name) { return new Shader { name = p_name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        [SerializeField] internal Vector2 m_offset = Vector2.zero;
        [SerializeField] internal Vector2 m_scale = Vector2.one;
        readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

        public Material(Shader p_shader) { shader = p_shader; }

        /// <summary>Unity 4 builds a material from shader source; the shader is named by its first quoted name.</summary>
        public Material(string p_contents)
        {
            string[] parts = (p_contents ?? string.Empty).Split('"');
            shader = new Shader { name = parts.Length > 1 ? parts[1] : string.Empty };
        }

        public Material(Material p_source)
        {
            shader = p_source.shader;
            m_offset = p_source.m_offset;
            m_scale = p_source.m_scale;
            foreach (KeyValuePair<string, Color> c in p_source.m_colors) m_colors[c.Key] = c.Value;
            foreach (KeyValuePair<string, Texture> t in p_source.m_textures) m_textures[t.Key] = t.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return m_offset; } set { m_offset = value; } }
        public Vector2 mainTextureScale { get { return m_scale; } set { m_scale = value; } }

        public void SetColor(string p_name, Color p_color) { m_colors[p_name] = p_color; }

        public Color GetColor(string p_name)
        {
            Color c;
            return m_colors.TryGetValue(p_name, out c) ? c : Color.white;
        }

        public void SetTexture(string p_name, Texture p_texture) { m_textures[p_name] = p_texture; }

        public Texture GetTexture(string p_name)
        {
            Texture t;
            return m_textures.TryGetValue(p_name, out t) ? t : null;
        }

        /// <summary>
        /// Sets up nothing for drawing and answers true only for pass 0, whatever the shader; Unity
        /// activates the given pass of the material's shader.
        /// </summary>
        public bool SetPass(int p_pass) { return p_pass == 0; }
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        [SerializeField] internal int m_width, m_height;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;

        public virtual int width { get { return m_width; } }
        public virtual int height { get { return m_height; } }
    }

    public class Texture2D : Texture
    {
        [SerializeField] internal Color[] m_pixels;
        [SerializeField] internal TextureFormat m_format;

        public Texture2D(int p_width, int p_height) : this(p_width, p_height, TextureFormat.ARGB32, true) { }

        /// <summary>
        /// The mipmap flag is ignored and no mip levels exist, unlike Unity, which builds a mip
        /// chain when it is true.
        /// </summary>
        public Texture2D(int p_width, int p_height, TextureFormat p_format, bool p_mipmap)
        {
            m_width = Math.Max(0, p_width);
            m_height = Math.Max(0, p_height);
            m_format = p_format;
            m_pixels = new Color[m_width * m_height];
        }

        public TextureFormat format { get { return m_format; } }

        public void SetPixel(int p_x, int p_y, Color p_color)
        {
            // Coordinates outside the texture are dropped silently; Unity instead clamps or
            // repeats them according to the texture's wrap mode.
            if (p_x >= 0 && p_y >= 0 && p_x < m_width && p_y < m_height) m_pixels[p_y * m_width + p_x] = p_color;
        }

        /// <summary>
        /// Does nothing; Unity uploads the changed pixels to the GPU here.
        /// </summary>
        public void Apply() { }

        /// <summary>Reads screen pixels; with nothing rendered the screen shows the main camera's
        /// background colour.</summary>
        public void ReadPixels(Rect p_source, int p_dest_x, int p_dest_y)
        {
            Camera cam = Camera.main;
            Color background = cam != null ? cam.backgroundColor : Color.black;
            background.a = 1f;
            for (int y = 0; y < (int)p_source.height; y++)
            {
                for (int x = 0; x < (int)p_source.width; x++) SetPixel(p_dest_x + x, p_dest_y + y, background);
            }
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = m_format != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + m_width * channels];
                for (int y = m_height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < m_width; x++)
                    {
                        Color c = m_pixels[y * m_width + x];
                        int o = 1 + x * channels;
                        row[o] = ToByte(c.r);
                        row[o + 1] = ToByte(c.g);
                        row[o + 2] = ToByte(c.b);
                        if (alpha) row[o + 3] = ToByte(c.a);
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, m_width);
            WriteBigEndian(header, 4, m_height);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>A texture of the size given by PNG data, or null when the data is no PNG.</summary>
        internal static Texture2D FromPNG(byte[] p_data)
        {
            if (p_data == null || p_data.Length < 24 || p_data[0] != 137 || p_data[1] != 80 || p_data[2] != 78 || p_data[3] != 71) return null;
            return new Texture2D(ReadBigEndian(p_data, 16), ReadBigEndian(p_data, 20));
        }

        static byte ToByte(float p_value) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(p_value) * 255f); }

        static int ReadBigEndian(byte[] p_data, int p_offset)
        {
            return (p_data[p_offset] << 24) | (p_data[p_offset + 1] << 16) | (p_data[p_offset + 2] << 8) | p_data[p_offset + 3];
        }

        static void WriteBigEndian(byte[] p_data, int p_offset, int p_value)
        {
            p_data[p_offset] = (byte)(p_value >> 24);
            p_data[p_offset + 1] = (byte)(p_value >> 16);
            p_data[p_offset + 2] = (byte)(p_value >> 8);
            p_data[p_offset + 3] = (byte)p_value;
        }

        static void WriteChunk(Stream p_stream, string p_type, byte[] p_data)
        {
            byte[] length = new byte[4];
            WriteBigEndian(length, 0, p_data.Length);
            p_stream.Write(length, 0, 4);
            byte[] typed = new byte[4 + p_data.Length];
            for (int i = 0; i < 4; i++) typed[i] = (byte)p_type[i];
            Array.Copy(p_data, 0, typed, 4, p_data.Length);
            p_stream.Write(typed, 0, typed.Length);
            byte[] crc = new byte[4];
            WriteBigEndian(crc, 0, (int)Crc32(typed));
            p_stream.Write(crc, 0, 4);
        }

        static uint Crc32(byte[] p_data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in p_data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return crc ^ 0xFFFFFFFF;
        }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_free = new List<RenderTexture>();
        public int depth;

        public RenderTexture(int p_width, int p_height, int p_depth)
        {
            m_width = p_width;
            m_height = p_height;
            depth = p_depth;
        }

        /// <summary>Hands out a released texture of that size again, or a new one.</summary>
        public static RenderTexture GetTemporary(int p_width, int p_height, int p_depth)
        {
            RenderTexture found = s_free.Find(t => t.m_width == p_width && t.m_height == p_height && t.depth == p_depth);
            if (found != null)
            {
                s_free.Remove(found);
                return found;
            }
            return new RenderTexture(p_width, p_height, p_depth);
        }

        public static void ReleaseTemporary(RenderTexture p_texture)
        {
            if (p_texture != null && !s_free.Contains(p_texture)) s_free.Add(p_texture);
        }
    }
}

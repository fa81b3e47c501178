// Part of the Unity stand-in: the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIUtility, Event), recording what is drawn and answering clicks.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>One thing drawn by a Repaint pass. ScreenRect is in screen GUI coordinates (top-left origin).</summary>
    public struct GuiDraw
    {
        public string Kind; // "Box", "Button", "Label", "DrawTexture", "Window"
        public string Text;
        public Texture Image;
        public Rect ScreenRect;
        public Color Color;
        public bool Enabled; // GUI.enabled when drawn (a disabled button never answers)
        public override string ToString() { return Kind + " '" + Text + "' " + ScreenRect; }
    }

    /// <summary>What the Repaint passes of the last frame drew, in drawing order (later on top).</summary>
    public static class GuiLog
    {
        public static readonly List<GuiDraw> Drawn = new List<GuiDraw>();
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        // A scroll view or window: the offset its contents are moved by and the area they are clipped to,
        // both in GUI coordinates before GUI.matrix.
        struct Group { public Vector2 Offset; public Rect Clip; public bool Clipped; }

        struct QueuedWindow { public int Id; public Rect Rect; public WindowFunction Func; public string Title; public Matrix4x4 Matrix; public Color Color; public bool Enabled; }

        static Matrix4x4 s_matrix = Matrix4x4.identity;
        static Color s_color = Color.white;
        static bool s_enabled = true;
        static int s_depth, s_windows;
        static readonly List<Group> s_groups = new List<Group>();
        static readonly List<QueuedWindow> s_windows_queued = new List<QueuedWindow>();
        static Dictionary<MonoBehaviour, int> s_depths = new Dictionary<MonoBehaviour, int>();

        public static Matrix4x4 matrix { get { return s_matrix; } set { s_matrix = value; } }
        public static Color color { get { return s_color; } set { s_color = value; } }
        public static bool enabled { get { return s_enabled; } set { s_enabled = value; } }

        /// <summary>Per behaviour: from the next frame on, lower depths are drawn on top and get the click first.</summary>
        public static int depth { get { return s_depth; } set { s_depth = value; } }

        internal static void Reset()
        {
            s_matrix = Matrix4x4.identity;
            s_color = Color.white;
            s_enabled = true;
            s_depth = s_windows = 0;
            s_groups.Clear();
            s_windows_queued.Clear();
            s_depths.Clear();
            Event.s_current = null;
            GuiLog.Drawn.Clear();
            GL.Reset();
        }

        /// <summary>Runs the OnGUI of the live behaviours: a MouseDown pass (front to back) when the host clicked
        /// this frame, then the Repaint pass (back to front) whose drawing GuiLog keeps.</summary>
        internal static void RunFrame()
        {
            List<MonoBehaviour> behaviours = Engine.GuiBehaviours().ToList();
            Dictionary<MonoBehaviour, int> old = s_depths;
            s_depths = behaviours.ToDictionary(mb => mb, mb => { int d; old.TryGetValue(mb, out d); return d; });
            if (Input.s_down)
            {
                Event click = new Event(EventType.MouseDown, 0);
                foreach (MonoBehaviour mb in Engine.GuiBehaviours().OrderBy(DepthOf).ToList()) RunPass(mb, click);
            }
            GuiLog.Drawn.Clear();
            foreach (MonoBehaviour mb in Engine.GuiBehaviours().OrderByDescending(DepthOf).ToList())
            {
                RunPass(mb, new Event(EventType.Repaint, 0));
            }
            Event.s_current = null;
            s_groups.Clear();
        }

        static int DepthOf(MonoBehaviour p_mb)
        {
            int d;
            s_depths.TryGetValue(p_mb, out d);
            return d;
        }

        static void RunPass(MonoBehaviour p_mb, Event p_event)
        {
            if (p_mb == null) return;
            s_matrix = Matrix4x4.identity;
            s_color = Color.white;
            s_enabled = true;
            s_depth = DepthOf(p_mb);
            s_groups.Clear();
            s_windows_queued.Clear();
            Event.s_current = p_event;
            object ignored;
            Engine.TryInvoke(p_mb, "OnGUI", null, out ignored);
            RunWindows();
            s_depths[p_mb] = s_depth;
        }

        // ---------------------------------------------------------------- placement

        internal static Vector2 Offset { get { return s_groups.Count == 0 ? Vector2.zero : s_groups[s_groups.Count - 1].Offset; } }

        static void Push(Vector2 p_offset, Rect p_clip, bool p_clipped)
        {
            Group top = s_groups.Count == 0 ? new Group() : s_groups[s_groups.Count - 1];
            Group g = new Group { Offset = top.Offset + p_offset, Clip = top.Clip, Clipped = top.Clipped };
            if (p_clipped)
            {
                Rect c = new Rect(p_clip.x + top.Offset.x, p_clip.y + top.Offset.y, p_clip.width, p_clip.height);
                g.Clip = !top.Clipped ? c : Rect.MinMaxRect(Mathf.Max(c.xMin, top.Clip.xMin), Mathf.Max(c.yMin, top.Clip.yMin),
                                                            Mathf.Min(c.xMax, top.Clip.xMax), Mathf.Min(c.yMax, top.Clip.yMax));
                g.Clipped = true;
            }
            s_groups.Add(g);
        }

        internal static void Pop(string p_what)
        {
            if (s_groups.Count == 0) Debug.LogError(p_what + " called without a matching Begin");
            else s_groups.RemoveAt(s_groups.Count - 1);
        }

        /// <summary>The mouse in GUI coordinates before GUI.matrix, relative to the screen (no group offset).</summary>
        internal static Vector2 MouseUnclipped()
        {
            Vector3 p = new Vector3(Input.s_mouse.x, Screen.height - Input.s_mouse.y, 0f);
            return s_matrix.inverse.MultiplyPoint(p);
        }

        internal static Vector2 MouseInGroup() { return MouseUnclipped() - Offset; }

        static Rect ToScreen(Rect p_r)
        {
            Vector2 o = Offset;
            Vector3[] c = new Vector3[4];
            for (int k = 0; k < 4; k++)
            {
                c[k] = s_matrix.MultiplyPoint(new Vector3((k & 1) == 0 ? p_r.xMin + o.x : p_r.xMax + o.x, k < 2 ? p_r.yMin + o.y : p_r.yMax + o.y, 0f));
            }
            return Rect.MinMaxRect(c.Min(v => v.x), c.Min(v => v.y), c.Max(v => v.x), c.Max(v => v.y));
        }

        static bool InGui()
        {
            if (Event.s_current == null) Debug.LogError("You can only call GUI functions from inside OnGUI.");
            return Event.s_current != null;
        }

        static bool InPass(EventType p_type) { return InGui() && Event.s_current.type == p_type; }

        static void Record(string p_kind, Rect p_rect, string p_text, Texture p_image)
        {
            if (!InPass(EventType.Repaint)) return;
            GuiLog.Drawn.Add(new GuiDraw
            {
                Kind = p_kind, Text = p_text, Image = p_image, ScreenRect = ToScreen(p_rect), Color = s_color, Enabled = s_enabled
            });
        }

        static bool Clicked(Rect p_rect)
        {
            if (!InPass(EventType.MouseDown) || !s_enabled) return false;
            Vector2 q = MouseUnclipped();
            Group top = s_groups.Count == 0 ? new Group() : s_groups[s_groups.Count - 1];
            if (top.Clipped && !top.Clip.Contains(q)) return false;
            if (!p_rect.Contains(q - top.Offset)) return false;
            Event.s_current.Use();
            return true;
        }

        // ---------------------------------------------------------------- controls

        public static void Box(Rect p_rect, string p_text) { Record("Box", p_rect, p_text, null); }

        public static void Box(Rect p_rect, string p_text, GUIStyle p_style) { Record("Box", p_rect, p_text, null); }

        public static void Label(Rect p_rect, string p_text) { Record("Label", p_rect, p_text, null); }

        public static void DrawTexture(Rect p_rect, Texture p_image)
        {
            if (p_image != null) Record("DrawTexture", p_rect, null, p_image);
        }

        public static bool Button(Rect p_rect, string p_text)
        {
            Record("Button", p_rect, p_text, null);
            return Clicked(p_rect);
        }

        public static bool Button(Rect p_rect, Texture p_image)
        {
            Record("Button", p_rect, null, p_image);
            return Clicked(p_rect);
        }

        /// <summary>Contents are placed relative to p_position's top-left, moved by the scroll and clipped to
        /// p_position. Returns the scroll kept inside the content.</summary>
        public static Vector2 BeginScrollView(Rect p_position, Vector2 p_scroll, Rect p_view)
        {
            Vector2 s = new Vector2(Mathf.Clamp(p_scroll.x, 0f, Mathf.Max(0f, p_view.width - p_position.width)),
                                    Mathf.Clamp(p_scroll.y, 0f, Mathf.Max(0f, p_view.height - p_position.height)));
            Push(new Vector2(p_position.x - s.x, p_position.y - s.y), p_position, true);
            return s;
        }

        public static void EndScrollView() { Pop("GUI.EndScrollView"); }

        /// <summary>Queues the window: as in Unity, windows are drawn after the OnGUI that asked for them (on top),
        /// contents relative to the window's top-left and clipped to it. Windows stay put: returns p_rect.</summary>
        public static Rect Window(int p_id, Rect p_rect, WindowFunction p_func, string p_title)
        {
            if (InGui())
            {
                s_windows_queued.Add(new QueuedWindow { Id = p_id, Rect = p_rect, Func = p_func, Title = p_title, Matrix = s_matrix, Color = s_color, Enabled = s_enabled });
            }
            return p_rect;
        }

        static void RunWindows()
        {
            for (int i = 0; i < s_windows_queued.Count; i++)
            {
                QueuedWindow w = s_windows_queued[i];
                s_matrix = w.Matrix;
                s_color = w.Color;
                s_enabled = w.Enabled;
                s_groups.Clear();
                Record("Window", w.Rect, w.Title, null);
                Push(new Vector2(w.Rect.x, w.Rect.y), w.Rect, true);
                s_windows++;
                try
                {
                    if (w.Func != null) w.Func(w.Id);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                s_windows--;
            }
            s_windows_queued.Clear();
            s_groups.Clear();
        }

        /// <summary>Windows are not dragged in the stand-in (the window keeps its rect); outside a window's
        /// function this is an error, as in Unity.</summary>
        public static void DragWindow()
        {
            if (s_windows == 0) Debug.LogError("GUI.DragWindow called outside a window function");
        }

        internal static void PushLayoutScroll(Vector2 p_scroll) { Push(-p_scroll, new Rect(), false); }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string m_kind;
        internal readonly object m_value;
        internal GUILayoutOption(string p_kind, object p_value) { m_kind = p_kind; m_value = p_value; }
    }

    public static class GUILayout
    {
        /// <summary>No automatic layout: contents are moved by the scroll position only.</summary>
        public static Vector2 BeginScrollView(Vector2 p_scroll, params GUILayoutOption[] p_options)
        {
            GUI.PushLayoutScroll(p_scroll);
            return p_scroll;
        }

        public static void EndScrollView() { GUI.Pop("GUILayout.EndScrollView"); }

        public static GUILayoutOption ExpandHeight(bool p_expand) { return new GUILayoutOption("ExpandHeight", p_expand); }
    }

    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        GUIStyleState m_normal = new GUIStyleState();
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public bool wordWrap;
        public GUIStyleState normal { get { return m_normal; } set { m_normal = value ?? new GUIStyleState(); } }
    }

    public static class GUIUtility
    {
        /// <summary>Turns later drawing by p_angle degrees (clockwise on screen) about p_pivot, a point of the
        /// current group, applied after the present GUI.matrix.</summary>
        public static void RotateAroundPivot(float p_angle, Vector2 p_pivot)
        {
            Vector2 p = p_pivot + GUI.Offset;
            Matrix4x4 rotate = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, p_angle), Vector3.one) *
                               Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one);
            GUI.matrix = rotate * GUI.matrix;
        }
    }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, Used = 12,
        [System.Obsolete("Use MouseDown instead")] mouseDown = 0
    }

    public class Event
    {
        internal static Event s_current;
        EventType m_type;
        readonly int m_button;

        internal Event(EventType p_type, int p_button) { m_type = p_type; m_button = p_button; }

        /// <summary>The event being processed by OnGUI; null outside OnGUI.</summary>
        public static Event current { get { return s_current; } }

        public EventType type { get { return m_type; } }

        /// <summary>The mouse button of the event (the host's mouse has the left button, 0, only).</summary>
        public int button { get { return m_button; } }

        /// <summary>The mouse in the current GUI space: through the inverse of GUI.matrix, relative to the group.</summary>
        public Vector2 mousePosition { get { return GUI.MouseInGroup(); } }

        /// <summary>Marks the event taken: later controls no longer see it.</summary>
        public void Use() { m_type = EventType.Used; }
    }
}

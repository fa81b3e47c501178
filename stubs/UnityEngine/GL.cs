// Part of the Unity stand-in: GL, the low-level drawing calls; nothing is drawn, the vertices are recorded in GLLog.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What GL was given since the last Clear: vertices (through the loaded matrix: pixel matrix =
    /// as given, ortho = times the screen size), their colours, and the complete LINES segments.</summary>
    public static class GLLog
    {
        public static readonly List<Vector3> Vertices = new List<Vector3>();
        public static readonly List<Color> Colors = new List<Color>();
        public static int Lines;

        public static void Clear()
        {
            Vertices.Clear();
            Colors.Clear();
            Lines = 0;
        }
    }

    public static class GL
    {
        public const int LINES = 1;
        public const int TRIANGLES = 4;
        public const int QUADS = 7;

        static int s_mode = -1, s_count;
        static Color s_color = UnityEngine.Color.white;
        static Matrix4x4 s_matrix = Matrix4x4.identity;
        static readonly Stack<Matrix4x4> s_stack = new Stack<Matrix4x4>();

        internal static void Reset()
        {
            s_mode = -1;
            s_count = 0;
            s_color = UnityEngine.Color.white;
            s_matrix = Matrix4x4.identity;
            s_stack.Clear();
            GLLog.Clear();
        }

        public static void Begin(int p_mode)
        {
            if (s_mode >= 0) Debug.LogError("GL.Begin called before the previous GL.Begin was ended with GL.End");
            s_mode = p_mode;
            s_count = 0;
        }

        public static void End()
        {
            if (s_mode < 0) Debug.LogError("GL.End called without GL.Begin");
            s_mode = -1;
        }

        public static void Color(Color p_color) { s_color = p_color; }

        public static void Vertex3(float p_x, float p_y, float p_z) { Vertex(new Vector3(p_x, p_y, p_z)); }

        /// <summary>Outside Begin/End a vertex belongs to no primitive and is dropped.</summary>
        public static void Vertex(Vector3 p_v)
        {
            if (s_mode < 0) return;
            GLLog.Vertices.Add(s_matrix.MultiplyPoint(p_v));
            GLLog.Colors.Add(s_color);
            s_count++;
            if (s_mode == LINES && s_count % 2 == 0) GLLog.Lines++;
        }

        public static void LoadPixelMatrix() { s_matrix = Matrix4x4.identity; }

        public static void LoadOrtho() { s_matrix = Matrix4x4.Scale(new Vector3(Screen.width, Screen.height, 1f)); }

        public static void PushMatrix() { s_stack.Push(s_matrix); }

        public static void PopMatrix()
        {
            if (s_stack.Count == 0) Debug.LogError("GL.PopMatrix called without GL.PushMatrix");
            else s_matrix = s_stack.Pop();
        }
    }
}

// Part of the Unity stand-in: the host-side API that plays the editor's and the player's part for
// the example and the tests: scenes, prefabs, bundles and resources, the frame loop, screen,
// platform, paths, layers, input, authorization, and what was logged.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct LogEntry
    {
        public LogType Type;
        public string Message;
        public override string ToString() { return Type + ": " + Message; }
    }

    public static class UnityHost
    {
        public static readonly List<LogEntry> Log = new List<LogEntry>();

        /// <summary>Raised for every message logged, e.g. to print the log as it comes.</summary>
        public static event Action<LogEntry> Logged;

        internal static readonly Dictionary<string, Func<Object[]>> s_bundles = new Dictionary<string, Func<Object[]>>();
        internal static readonly Dictionary<string, Object> s_resources = new Dictionary<string, Object>();

        /// <summary>Destroys every object and puts the engine back in its starting state.</summary>
        public static void Reset()
        {
            Engine.Clear();
            Time.s_time = Time.s_delta = 0f;
            Time.s_frame = 0;
            Input.Reset();
            SetScreen(1024, 768);
            Application.s_platform = RuntimePlatform.OSXPlayer;
            Application.s_data_path = Application.s_persistent_data_path = Application.s_loaded_level = string.Empty;
            Application.s_is_editor = Application.s_quit_requested = Application.s_authorized = false;
            LayerMask.Reset();
            s_bundles.Clear();
            s_resources.Clear();
            WebCamTexture.s_devices = new WebCamDevice[0];
            GUI.Reset();
            Random.seed = 0;
            Log.Clear();
        }

        public static float FrameTime { get { return Time.s_step; } set { Time.s_step = value; } }

        public static bool QuitRequested { get { return Application.s_quit_requested; } }

        /// <summary>Registers the builder of a scene; it runs when the level is loaded, and its
        /// objects get Awake and OnEnable once it has built them all, as a loaded scene does.</summary>
        public static void RegisterScene(string p_name, Action p_build) { Engine.s_scenes[p_name] = p_build; }

        /// <summary>Loads a level at once, as the player does with the first scene.</summary>
        public static void LoadScene(string p_name) { Engine.LoadLevelNow(p_name); }

        public static void Step() { Engine.Step(); }

        public static void Step(int p_frames)
        {
            for (int i = 0; i < p_frames; i++) Engine.Step();
        }

        /// <summary>Steps frames until the condition holds; false if it did not within p_max_frames.</summary>
        public static bool StepUntil(Func<bool> p_condition, int p_max_frames)
        {
            for (int i = 0; i < p_max_frames; i++)
            {
                if (p_condition()) return true;
                Engine.Step();
            }
            return p_condition();
        }

        /// <summary>A prefab or other asset object: not in the scene, it gets no callbacks and the
        /// scene searches do not see it; Instantiate makes scene objects of it.</summary>
        public static GameObject NewAsset(string p_name, params Type[] p_components)
        {
            GameObject go = new GameObject(p_name);
            go.m_is_asset = true;
            foreach (Type t in p_components) go.AddComponent(t);
            return go;
        }

        public static AudioClip NewAudioClip(string p_name, float p_seconds)
        {
            return new AudioClip { name = p_name, m_length = p_seconds };
        }

        /// <summary>Registers an asset bundle file as the editor would have built it: writes the file
        /// at p_path and hands the assets of p_assets to every load of it.</summary>
        public static void RegisterBundle(string p_path, Func<Object[]> p_assets)
        {
            string path = Path.GetFullPath(p_path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "AssetBundle " + Path.GetFileName(path));
            s_bundles[path] = p_assets;
        }

        public static void RegisterResource(string p_path, Object p_asset) { s_resources[p_path] = p_asset; }

        public static void SetScreen(int p_width, int p_height)
        {
            Screen.s_width = p_width;
            Screen.s_height = p_height;
        }

        public static void SetPlatform(RuntimePlatform p_platform) { Application.s_platform = p_platform; }

        public static void SetDataPaths(string p_data_path, string p_persistent_data_path)
        {
            Application.s_data_path = p_data_path;
            Application.s_persistent_data_path = p_persistent_data_path;
        }

        public static void SetEditor(bool p_is_editor) { Application.s_is_editor = p_is_editor; }

        public static void SetLayer(int p_layer, string p_name) { LayerMask.s_names[p_layer] = p_name; }

        public static void SetAuthorization(bool p_granted) { Application.s_authorized = p_granted; }

        public static void SetWebCamDevices(params WebCamDevice[] p_devices) { WebCamTexture.s_devices = p_devices; }

        /// <summary>Mouse position in screen pixels (origin bottom left) and the left button, from
        /// the next frame on.</summary>
        public static void SetMouse(float p_x, float p_y, bool p_pressed)
        {
            Input.s_mouse = new Vector3(p_x, p_y, 0f);
            Input.s_pressed = p_pressed;
        }

        /// <summary>The key is down during the next frame.</summary>
        public static void PressKey(KeyCode p_key) { Input.s_keys_next.Add(p_key); }

        public static void SetTouches(params Touch[] p_touches) { Input.s_touches = p_touches ?? new Touch[0]; }

        internal static void AddLog(LogType p_type, object p_message)
        {
            Exception e = p_message as Exception;
            LogEntry entry = new LogEntry
            {
                Type = p_type,
                Message = e != null ? e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace : (p_message == null ? "Null" : p_message.ToString())
            };
            Log.Add(entry);
            if (Logged != null) Logged(entry);
        }
    }
}

// Part of the Unity stand-in: Time, Application, Screen, Input, Debug, LayerMask and the enums the
// scripts use. Their values are set by the host (see UnityHost).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_time, s_delta, s_step = 0.02f;
        internal static int s_frame;

        public static float time { get { return s_time; } }
        public static float deltaTime { get { return s_delta; } }
        public static int frameCount { get { return s_frame; } }

        /// <summary>
        /// Unlike Unity, which measures the real time between frames, every frame here adds the
        /// fixed s_step (0.02 s unless the host changes it) to time and sets deltaTime to that same
        /// step.
        /// </summary>
        internal static void BeginFrame()
        {
            s_frame++;
            s_delta = s_step;
            s_time += s_step;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
    }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        internal static RuntimePlatform s_platform = RuntimePlatform.OSXPlayer;
        internal static string s_data_path = string.Empty, s_persistent_data_path = string.Empty, s_loaded_level = string.Empty;
        internal static bool s_is_editor, s_quit_requested, s_authorized;

        public static RuntimePlatform platform { get { return s_platform; } }
        public static string dataPath { get { return s_data_path; } }
        public static string persistentDataPath { get { return s_persistent_data_path; } }
        public static bool isEditor { get { return s_is_editor; } }
        public static bool isWebPlayer { get { return s_platform == RuntimePlatform.OSXWebPlayer || s_platform == RuntimePlatform.WindowsWebPlayer; } }
        /// <summary>
        /// This stays true even when the host sets isEditor, whereas in the Unity editor it is
        /// false outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static string loadedLevelName { get { return s_loaded_level; } }

        /// <summary>Loads the level at the end of the frame, as Unity does.</summary>
        public static void LoadLevel(string p_name) { Engine.s_pending_level = p_name; }

        public static void Quit() { s_quit_requested = true; }

        /// <summary>
        /// p_mode is ignored, so one flag answers for every mode; Unity keeps webcam and microphone
        /// authorization apart.
        /// </summary>
        public static bool HasUserAuthorization(UserAuthorization p_mode) { return s_authorized; }

        public static AsyncOperation RequestUserAuthorization(UserAuthorization p_mode) { return new AsyncOperation(); }
    }

    public static class Screen
    {
        internal static int s_width = 1024, s_height = 768;
        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B = 98, C = 99, D = 100, Q = 113, S = 115, W = 119,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319,
        Mouse0 = 323, Mouse1 = 324
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Vector3 s_mouse;
        internal static bool s_pressed, s_was_pressed, s_down, s_up;
        internal static Touch[] s_touches = new Touch[0];
        internal static readonly HashSet<KeyCode> s_keys_next = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_keys_down = new HashSet<KeyCode>();

        internal static void BeginFrame()
        {
            s_down = s_pressed && !s_was_pressed;
            s_up = !s_pressed && s_was_pressed;
            s_was_pressed = s_pressed;
            s_keys_down.Clear();
            s_keys_down.UnionWith(s_keys_next);
            s_keys_next.Clear();
        }

        internal static void Reset()
        {
            s_mouse = Vector3.zero;
            s_pressed = s_was_pressed = s_down = s_up = false;
            s_touches = new Touch[0];
            s_keys_next.Clear();
            s_keys_down.Clear();
        }

        public static Vector3 mousePosition { get { return s_mouse; } }
        /// <summary>
        /// Only button 0 is modelled here, so buttons 1 and 2 always read false, unlike Unity.
        /// </summary>
        public static bool GetMouseButton(int p_button) { return p_button == 0 && s_pressed; }
        public static bool GetMouseButtonDown(int p_button) { return p_button == 0 && s_down; }
        public static bool GetMouseButtonUp(int p_button) { return p_button == 0 && s_up; }
        public static bool GetKeyDown(KeyCode p_key) { return s_keys_down.Contains(p_key); }
        public static int touchCount { get { return s_touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        public static Touch GetTouch(int p_index) { return s_touches[p_index]; }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object p_message) { UnityHost.AddLog(LogType.Log, p_message); }
        public static void LogWarning(object p_message) { UnityHost.AddLog(LogType.Warning, p_message); }
        public static void LogError(object p_message) { UnityHost.AddLog(LogType.Error, p_message); }
        public static void LogException(Exception p_exception) { UnityHost.AddLog(LogType.Exception, p_exception); }
    }

    public struct LayerMask
    {
        internal static readonly string[] s_names = new string[32];

        public int value;

        public static int NameToLayer(string p_name) { return Array.IndexOf(s_names, p_name); }

        internal static void Reset()
        {
            Array.Clear(s_names, 0, s_names.Length);
            s_names[0] = "Default";
            s_names[1] = "TransparentFX";
            s_names[2] = "Ignore Raycast";
            s_names[4] = "Water";
        }
    }
}

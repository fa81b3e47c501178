// Part of the Unity stand-in: sound and animation played in time, with nothing heard or moved.
// AudioSource plays a clip for its length as frames pass; Animation plays clips for their length
// and fires their AnimationEvents by message; the legacy particle emitter keeps its flag; the
// camera device (WebCamTexture) is not rebuilt: its devices are what the host sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal float m_length;
        public float length { get { return m_length; } }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        [NonSerialized] bool m_playing;
        [NonSerialized] float m_time;

        public bool isPlaying { get { return m_playing; } }

        public float time { get { return m_time; } set { m_time = Mathf.Max(0f, value); } }

        /// <summary>Plays the clip from the current time.</summary>
        public void Play()
        {
            if (clip == null)
            {
                Debug.LogWarning("AudioSource.Play: no audio clip");
                return;
            }
            if (m_time >= clip.length) m_time = 0f;
            m_playing = true;
        }

        public void Stop()
        {
            m_playing = false;
            m_time = 0f;
        }

        internal override void EngineEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        internal override void EngineDisable() { Stop(); }

        internal override void EngineFrame()
        {
            if (!m_playing) return;
            if (clip == null)
            {
                Stop();
                return;
            }
            m_time += Time.deltaTime * pitch;
            if (m_time < clip.length) return;
            if (loop && clip.length > 0f) m_time %= clip.length;
            else Stop();
        }
    }

    public sealed class AnimationEvent
    {
        public string functionName = string.Empty;
        public string stringParameter = string.Empty;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
        public float time;
    }

    public sealed class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;
        readonly List<AnimationEvent> m_events = new List<AnimationEvent>();

        public AnimationEvent[] events { get { return m_events.ToArray(); } }

        public void AddEvent(AnimationEvent p_event) { m_events.Add(p_event); }
    }

    /// <summary>A clip added to an Animation, as a foreach over the Animation hands it out.</summary>
    public sealed class AnimationState
    {
        /// <summary>
        /// Only the clip and its name are kept, unlike Unity's AnimationState, which also carries
        /// time, speed, weight, enabled, wrap mode and more.
        /// </summary>
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
    }

    public sealed class Animation : Behaviour, System.Collections.IEnumerable
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        [SerializeField] internal List<AnimationClip> m_clips = new List<AnimationClip>();
        [SerializeField] internal List<string> m_names = new List<string>();
        [NonSerialized] AnimationClip m_current;
        [NonSerialized] float m_time;
        [NonSerialized] bool m_playing;

        public bool isPlaying { get { return m_playing; } }

        /// <summary>Name of the clip playing now, empty when none plays.</summary>
        public string playingClip { get { return m_playing ? m_current.name : string.Empty; } }

        public void AddClip(AnimationClip p_clip, string p_name)
        {
            m_clips.Add(p_clip);
            m_names.Add(p_name);
        }

        public AnimationClip GetClip(string p_name)
        {
            int index = m_names.IndexOf(p_name);
            return index >= 0 ? m_clips[index] : null;
        }

        /// <summary>The states of the added clips; the default clip counts only when it was added too.</summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_clips.Count; i++) yield return new AnimationState { clip = m_clips[i], name = m_names[i] };
        }

        public bool Play() { return Start(clip, "default clip"); }

        public bool Play(string p_name) { return Start(GetClip(p_name), p_name); }

        bool Start(AnimationClip p_clip, string p_name)
        {
            if (p_clip == null)
            {
                Debug.LogWarning(string.Format("The animation state {0} could not be played because it couldn't be found!", p_name));
                return false;
            }
            m_current = p_clip;
            m_time = 0f;
            m_playing = true;
            Fire(-1f, 0f);
            return true;
        }

        public void Stop()
        {
            m_playing = false;
            m_time = 0f;
        }

        public void Rewind() { m_time = 0f; }

        internal override void EngineStart()
        {
            if (playAutomatically && clip != null) Play();
        }

        internal override void EngineDisable() { Stop(); }

        internal override void EngineFrame()
        {
            if (!m_playing) return;
            float previous = m_time;
            float length = m_current.length;
            m_time += Time.deltaTime;
            if (m_time < length)
            {
                Fire(previous, m_time);
                return;
            }
            Fire(previous, length);
            WrapMode mode = m_current.wrapMode != WrapMode.Default ? m_current.wrapMode : wrapMode;
            if (m_playing && mode == WrapMode.Loop && length > 0f)
            {
                m_time %= length;
                Fire(-1f, m_time);
            }
            else
            {
                m_playing = false;
            }
        }

        /// <summary>Sends the events whose time lies in (p_from, p_to] to the object's scripts.</summary>
        void Fire(float p_from, float p_to)
        {
            foreach (AnimationEvent e in m_current.events)
            {
                if (e.time <= p_from || e.time > p_to) continue;
                // The event's string parameter is always the one passed, unlike Unity, which
                // chooses the float, int, string or object parameter, or the whole AnimationEvent,
                // to match the receiving method's signature.
                if (!Engine.SendMessage(m_game_object, e.functionName, e.stringParameter))
                {
                    Debug.LogError(string.Format("AnimationEvent '{0}' has no receiver! Are you missing a component?", e.functionName));
                }
                if (!m_playing || m_destroyed) return;
            }
        }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
        [SerializeField] internal bool m_enabled = true;
        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
    }

    public struct WebCamDevice
    {
        public WebCamDevice(string p_name, bool p_is_front_facing) : this()
        {
            name = p_name;
            isFrontFacing = p_is_front_facing;
        }

        public string name { get; private set; }
        public bool isFrontFacing { get; private set; }
    }

    public sealed class WebCamTexture : Texture
    {
        internal static WebCamDevice[] s_devices = new WebCamDevice[0];
        bool m_playing;

        public WebCamTexture(string p_device_name, int p_width, int p_height, int p_fps)
        {
            deviceName = p_device_name;
            m_width = p_width;
            m_height = p_height;
            requestedFPS = p_fps;
        }

        public static WebCamDevice[] devices { get { return (WebCamDevice[])s_devices.Clone(); } }

        public string deviceName { get; private set; }
        public float requestedFPS { get; private set; }
        public bool isPlaying { get { return m_playing; } }

        public void Play()
        {
            if (Array.FindIndex(s_devices, d => d.name == deviceName) < 0)
            {
                Debug.LogError(string.Format("Couldn't find a camera device named '{0}'", deviceName));
                return;
            }
            m_playing = true;
        }

        public void Stop() { m_playing = false; }
    }
}

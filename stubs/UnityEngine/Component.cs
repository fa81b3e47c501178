// Part of the Unity stand-in: Component, Behaviour and MonoBehaviour with coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_game_object;
        internal bool m_awoken;
        internal bool m_enabled_called;
        internal bool m_started;

        public GameObject gameObject
        {
            get
            {
                if (m_destroyed) throw new MissingReferenceException(string.Format("The object of type '{0}' has been destroyed but you are still trying to access it.", GetType().Name));
                return m_game_object;
            }
        }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return m_game_object != null ? m_game_object.name : base.name; }
            set { if (m_game_object != null) m_game_object.name = value; else base.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public Component GetComponent(Type p_type) { return gameObject.GetComponent(p_type); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component[] GetComponents(Type p_type) { return gameObject.GetComponents(p_type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool p_include_inactive) { return gameObject.GetComponentsInChildren<T>(p_include_inactive); }

        public void SendMessage(string p_method) { gameObject.SendMessage(p_method); }
        public void SendMessage(string p_method, object p_value) { gameObject.SendMessage(p_method, p_value); }
        public void SendMessage(string p_method, SendMessageOptions p_options) { gameObject.SendMessage(p_method, p_options); }
        public void SendMessage(string p_method, object p_value, SendMessageOptions p_options) { gameObject.SendMessage(p_method, p_value, p_options); }
        public void BroadcastMessage(string p_method) { gameObject.BroadcastMessage(p_method); }
        public void BroadcastMessage(string p_method, object p_value, SendMessageOptions p_options) { gameObject.BroadcastMessage(p_method, p_value, p_options); }

        // Unity 4's shortcut properties.
        public Camera camera { get { return gameObject.camera; } }
        public Renderer renderer { get { return gameObject.renderer; } }
        public Collider collider { get { return gameObject.collider; } }
        public AudioSource audio { get { return gameObject.audio; } }
        public Animation animation { get { return gameObject.animation; } }
        public ParticleEmitter particleEmitter { get { return gameObject.particleEmitter; } }

        // Hooks through which the engine's own components follow the life cycle.
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual void EngineStart() { }
        internal virtual void EngineFrame() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                Engine.RefreshState(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator p_routine)
        {
            return Engine.StartCoroutine(this, p_routine);
        }

        public void StopAllCoroutines() { Engine.StopCoroutines(this); }

        public static void print(object p_message) { Debug.Log(p_message); }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float p_seconds) { m_seconds = p_seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done = true;
        public bool isDone { get { return m_done; } }
        /// <summary>
        /// Progress here is only ever 0 or 1, where Unity's asynchronous operations report
        /// fractions while they run.
        /// </summary>
        public float progress { get { return m_done ? 1f : 0f; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal object m_waiting_for;
        internal int m_yield_frame;
        internal float m_resume_time;
        internal bool m_done;
        internal bool m_stopped;
        internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
    }
}

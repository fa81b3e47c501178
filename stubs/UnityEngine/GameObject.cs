// Part of the Unity stand-in: GameObject with its components, activation and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_active_self = true;
        internal bool m_is_asset;

        /// <summary>
        /// The layer is a plain field here with no range check, whereas Unity's layer setter only
        /// accepts 0 to 31 and reports an error for any other value.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, whose tag setter raises an error for
        /// a tag that is not defined in the project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string p_name) : this(p_name, null) { }

        public GameObject(string p_name, params Type[] p_components)
        {
            name = p_name;
            m_transform = new Transform();
            m_transform.m_game_object = this;
            m_components.Add(m_transform);
            Engine.Register(this);
            if (p_components != null)
            {
                foreach (Type t in p_components) AddComponent(t);
            }
        }

        internal bool IsAsset { get { return transform.root.gameObject.m_is_asset; } }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_active_self; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_active_self) return false;
                Transform parent = m_transform.m_parent;
                return parent == null || parent.m_game_object.activeInHierarchy;
            }
        }

        /// <summary>Unity 4's obsolete flag: reads as active in the hierarchy, sets the object's own flag.</summary>
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool p_value)
        {
            if (m_active_self == p_value) return;
            m_active_self = p_value;
            Engine.RefreshHierarchy(this);
        }

        public void SetActiveRecursively(bool p_value)
        {
            Engine.ForEachInHierarchy(this, go => go.m_active_self = p_value);
            Engine.RefreshHierarchy(this);
        }

        public Component AddComponent(Type p_type) { return Engine.AddComponent(this, p_type); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type p_type)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && p_type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component[] GetComponents(Type p_type)
        {
            List<Component> result = new List<Component>();
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && p_type.IsInstanceOfType(c)) result.Add(c);
            }
            return result.ToArray();
        }

        public T[] GetComponents<T>()
        {
            return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c);
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool p_include_inactive)
        {
            List<T> result = new List<T>();
            Engine.ForEachInHierarchy(this, go =>
            {
                if (!p_include_inactive && !go.activeInHierarchy) return;
                foreach (Component c in go.GetComponents(typeof(T))) result.Add((T)(object)c);
            });
            return result.ToArray();
        }

        public void SendMessage(string p_method) { SendMessage(p_method, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string p_method, object p_value) { SendMessage(p_method, p_value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string p_method, SendMessageOptions p_options) { SendMessage(p_method, null, p_options); }

        public void SendMessage(string p_method, object p_value, SendMessageOptions p_options)
        {
            if (!(activeInHierarchy && Engine.SendMessage(this, p_method, p_value)) && p_options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(string.Format("SendMessage {0} has no receiver!", p_method));
            }
        }

        public void BroadcastMessage(string p_method) { BroadcastMessage(p_method, null, SendMessageOptions.RequireReceiver); }

        public void BroadcastMessage(string p_method, object p_value) { BroadcastMessage(p_method, p_value, SendMessageOptions.RequireReceiver); }

        public void BroadcastMessage(string p_method, object p_value, SendMessageOptions p_options)
        {
            bool received = false;
            Engine.ForEachInHierarchy(this, go =>
            {
                if (go.activeInHierarchy) received |= Engine.SendMessage(go, p_method, p_value);
            });
            if (!received && p_options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(string.Format("BroadcastMessage {0} has no receiver!", p_method));
            }
        }

        // Unity 4's shortcut properties.
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
    }
}

// Part of the Unity stand-in: UnityEngine.Object, the base of every engine object, with Unity's
// "destroyed equals null" comparison, instance ids and the static object functions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's base object. A reference that is null or marked destroyed compares equal to
    /// null and converts to false. Each object takes the next decreasing id (-1, -2, …) from a
    /// shared counter. The static destroy, find and instantiate calls hand their work to Engine.
    /// </summary>
    public class Object
    {
        static int s_next_id;
        readonly int m_id = --s_next_id;
        internal bool m_destroyed;
        internal bool m_dont_destroy_on_load;
        string m_name = string.Empty;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value ?? string.Empty; }
        }

        public int GetInstanceID() { return m_id; }

        internal static bool IsDead(Object p_obj)
        {
            return ReferenceEquals(p_obj, null) || p_obj.m_destroyed;
        }

        public static bool operator ==(Object p_a, Object p_b)
        {
            bool a_dead = IsDead(p_a), b_dead = IsDead(p_b);
            if (a_dead || b_dead) return a_dead && b_dead;
            return ReferenceEquals(p_a, p_b);
        }

        public static bool operator !=(Object p_a, Object p_b) { return !(p_a == p_b); }

        public static implicit operator bool(Object p_obj) { return !IsDead(p_obj); }

        public override bool Equals(object p_other)
        {
            if (p_other == null) return IsDead(this);
            Object other = p_other as Object;
            return !ReferenceEquals(other, null) && this == other;
        }

        public override int GetHashCode() { return m_id; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", m_name, GetType().FullName);
        }

        public static void Destroy(Object p_obj) { Engine.DestroyLater(p_obj); }

        public static void DestroyImmediate(Object p_obj) { Engine.DestroyNow(p_obj); }

        /// <summary>
        /// The asset flag is ignored, so this acts exactly like the one-argument form; in Unity the
        /// flag decides whether an asset may be destroyed.
        /// </summary>
        public static void DestroyImmediate(Object p_obj, bool p_allow_destroying_assets) { Engine.DestroyNow(p_obj); }

        public static void DontDestroyOnLoad(Object p_obj)
        {
            if (IsDead(p_obj)) return;
            Component comp = p_obj as Component;
            GameObject go = comp != null ? comp.m_game_object : p_obj as GameObject;
            if (go != null) go.transform.root.gameObject.m_dont_destroy_on_load = true;
            else p_obj.m_dont_destroy_on_load = true;
        }

        public static Object FindObjectOfType(Type p_type)
        {
            foreach (Object o in Engine.FindSceneObjects(p_type)) return o;
            return null;
        }

        public static Object[] FindObjectsOfType(Type p_type)
        {
            return new List<Object>(Engine.FindSceneObjects(p_type)).ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object Instantiate(Object p_original)
        {
            return Engine.Clone(p_original, null, null);
        }

        public static Object Instantiate(Object p_original, Vector3 p_position, Quaternion p_rotation)
        {
            return Engine.Clone(p_original, p_position, p_rotation);
        }

        public static T Instantiate<T>(T p_original) where T : Object { return (T)Instantiate((Object)p_original); }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string p_message) : base(p_message) { }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type p_type) { m_Type0 = p_type; }
        public RequireComponent(Type p_type0, Type p_type1) { m_Type0 = p_type0; m_Type1 = p_type1; }
        public RequireComponent(Type p_type0, Type p_type1, Type p_type2) { m_Type0 = p_type0; m_Type1 = p_type1; m_Type2 = p_type2; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}

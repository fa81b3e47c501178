// Part of the Unity stand-in: Transform, the hierarchy and the local/world pose kept consistent through it.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        [SerializeField] internal Vector3 m_local_position = Vector3.zero;
        [SerializeField] internal Quaternion m_local_rotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_local_scale = Vector3.one;

        public Vector3 localPosition { get { return m_local_position; } set { m_local_position = value; } }
        public Quaternion localRotation { get { return m_local_rotation; } set { m_local_rotation = value; } }
        public Vector3 localScale { get { return m_local_scale; } set { m_local_scale = value; } }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value); }
        }

        /// <summary>Like Unity, the world pose is kept when the parent changes.</summary>
        public void SetParent(Transform p_parent)
        {
            if (m_parent == p_parent) return;
            for (Transform t = p_parent; t != null; t = t.m_parent)
            {
                if (t == this) { Debug.LogError("A transform cannot be its own ancestor"); return; }
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = p_parent;
            if (p_parent != null) p_parent.m_children.Add(this);
            position = pos;
            rotation = rot;
            Vector3 parent_scale = p_parent != null ? p_parent.lossyScale : Vector3.one;
            m_local_scale = new Vector3(Div(scale.x, parent_scale.x), Div(scale.y, parent_scale.y), Div(scale.z, parent_scale.z));
            Engine.RefreshHierarchy(m_game_object);
        }

        static float Div(float p_a, float p_b) { return p_b == 0f ? p_a : p_a / p_b; }

        public Vector3 position
        {
            get { return m_parent == null ? m_local_position : m_parent.localToWorldMatrix.MultiplyPoint3x4(m_local_position); }
            set { m_local_position = m_parent == null ? value : m_parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_local_rotation : m_parent.rotation * m_local_rotation; }
            set { m_local_rotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // This multiplies the scales axis by axis down the chain and ignores the parents'
            // rotations, whereas Unity derives lossyScale from the world matrix, so it differs
            // under rotated, non-uniformly scaled parents; SetParent's local scale is computed
            // from this value.
            get { return m_parent == null ? m_local_scale : Vector3.Scale(m_parent.lossyScale, m_local_scale); }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value.x, value.y, value.z); } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_local_position, m_local_rotation, m_local_scale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        /// <summary>Turns the transform about the world axis through p_point by p_angle degrees.</summary>
        public void RotateAround(Vector3 p_point, Vector3 p_axis, float p_angle)
        {
            Quaternion q = Quaternion.AngleAxis(p_angle, p_axis);
            position = p_point + q * (position - p_point);
            rotation = q * rotation;
        }

        /// <summary>Unity 4's obsolete overload: turns about the world axis through the object's own
        /// position by an angle in radians.</summary>
        public void RotateAround(Vector3 p_axis, float p_angle)
        {
            RotateAround(position, p_axis, p_angle * Mathf.Rad2Deg);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        public int childCount { get { return m_children.Count; } }

        public int GetChildCount() { return m_children.Count; }

        public Transform GetChild(int p_index) { return m_children[p_index]; }

        public bool IsChildOf(Transform p_parent)
        {
            for (Transform t = this; t != null; t = t.m_parent)
            {
                if (t == p_parent) return true;
            }
            return false;
        }
    }
}

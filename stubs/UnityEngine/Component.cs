// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and Transform (Unity engine): the
// component model, the MonoBehaviour life cycle and coroutines, and the transform hierarchy with
// local and world positions (rotation is kept but does not move children).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Components forward their name, lookups and messages to their game object. Destroying a
    /// MonoBehaviour first deactivates it if its object is active, sends OnDestroy if it has
    /// awoken, and then drops it from the object's component list. A MonoBehaviour sends Awake once
    /// on its first activation, after Serialization.Fill. From then on it sends OnEnable and
    /// OnDisable as m_onEnabled flips, and that flag is on only while the script is enabled, awoken
    /// and its object active. Transform keeps parent and child lists and finds world position and
    /// lossy scale by walking up through its parents.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject.transform; } }

        internal override string NameOf() { return m_gameObject != null ? m_gameObject.name : base.NameOf(); }

        internal override void SetName(string value)
        {
            if (m_gameObject != null) m_gameObject.name = value; else base.SetName(value);
        }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null) { m_gameObject.SendMessage(methodName, value); }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (this is MonoBehaviour mb)
            {
                if (m_gameObject.m_activeInHierarchy) mb.Deactivate();
                mb.CallDestroy();
            }
            m_gameObject.m_components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb) mb.EnabledChanged();
            }
        }

        public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.m_activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_onEnabled;
        internal bool m_filled;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_gameObject.m_activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var c in m_coroutines.ToArray()) c.Stop();
        }

        internal void Activate()
        {
            if (!m_awoken)
            {
                m_awoken = true;
                Serialization.Fill(this);
                Engine.Message(this, "Awake");
                if (m_destroyed || !m_gameObject.m_activeInHierarchy) return;
            }
            EnabledChanged();
        }

        internal void Deactivate()
        {
            if (m_onEnabled)
            {
                m_onEnabled = false;
                Engine.Message(this, "OnDisable");
            }
            StopAllCoroutines();
        }

        internal void EnabledChanged()
        {
            bool on = m_enabled && m_awoken && m_gameObject.m_activeInHierarchy;
            if (on == m_onEnabled) return;
            m_onEnabled = on;
            if (on)
            {
                Engine.Register(this);
                Engine.Message(this, "OnEnable");
            }
            else
            {
                Engine.Message(this, "OnDisable");
            }
        }

        internal void CallDestroy()
        {
            if (m_awoken) Engine.Message(this, "OnDestroy");
            StopAllCoroutines();
        }
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero;
        internal Vector3 m_localScale = Vector3.one;
        internal Quaternion m_localRotation = Quaternion.identity;

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }

        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }

        public Vector3 lossyScale
        {
            get
            {
                if (m_parent == null) return m_localScale;
                return Vector3.Scale(m_parent.lossyScale, m_localScale);
            }
        }

        public Vector3 position
        {
            get
            {
                if (m_parent == null) return m_localPosition;
                return m_parent.position + Vector3.Scale(m_parent.lossyScale, m_localPosition);
            }
            set
            {
                if (m_parent == null) { m_localPosition = value; return; }
                m_localPosition = Divide(value - m_parent.position, m_parent.lossyScale);
            }
        }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return m_parent == null ? this : m_parent.root; } }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }

        /// <summary>Finds a child by name, or a descendant by a path of names ("a/b").</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var child in current.m_children)
                {
                    if (child.gameObject.name == part) { next = child; break; }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            SetParentInternal(p, worldPositionStays);
            gameObject.RefreshActive();
        }

        internal void SetParentInternal(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            Vector3 worldPos = position, worldScale = lossyScale;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                m_localScale = p == null ? worldScale : Divide(worldScale, p.lossyScale);
            }
        }

        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) return;
            var list = m_parent.m_children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}

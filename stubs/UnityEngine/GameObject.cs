// Stand-in for UnityEngine.GameObject (Unity engine): name, active state and hierarchy, components,
// Find by name and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();

        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_activeInHierarchy;
        internal bool m_dontDestroy;
        private readonly Transform m_transform;

        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool activate)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            s_all.Add(this);
            if (activate) RefreshActive();
        }

        public GameObject gameObject { get { return this; } }

        public Transform transform { get { return m_transform; } }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy { get { return m_activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            m_activeSelf = value;
            RefreshActive();
        }

        /// <summary>Brings activeInHierarchy of this object and its children in line with their
        /// parents, running Awake, OnEnable and OnDisable as Unity does.</summary>
        internal void RefreshActive()
        {
            if (m_destroyed) return;
            Transform p = m_transform.m_parent;
            bool now = m_activeSelf && (p == null || p.gameObject.m_activeInHierarchy);
            if (now == m_activeInHierarchy) return;
            m_activeInHierarchy = now;
            if (now)
            {
                foreach (var c in m_components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_destroyed) mb.Activate();
                }
            }
            else
            {
                foreach (var c in m_components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_destroyed) mb.Deactivate();
                }
            }
            foreach (var child in m_transform.m_children.ToArray()) child.gameObject.RefreshActive();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = AddComponentInternal(type, true);
            if (c is MonoBehaviour mb && m_activeInHierarchy)
            {
                Serialization.Fill(mb);
                mb.Activate();
            }
            return c;
        }

        internal Component AddComponentInternal(Type type, bool addRequired)
        {
            if (addRequired)
            {
                foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    // Only the first type that a RequireComponent names is added here; Unity also
                    // adds the second and third types it names.
                    if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponentInternal(rc.m_Type0, true);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
            {
                if (!c.m_destroyed && c is T t) return t;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();
        }

        /// <summary>The components of this object and its descendants, active ones unless asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || m_activeInHierarchy) found.AddRange(GetComponents<T>());
            foreach (var child in m_transform.m_children) found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        /// <summary>Finds an active object by name, or by a path of names from a root ("a/b").</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var go in s_all)
                {
                    if (go.m_destroyed || go.m_transform.m_parent != null || go.name != parts[0]) continue;
                    Transform t = go.m_transform.Find(parts[1]);
                    if (t != null && t.gameObject.m_activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in s_all)
            {
                if (!go.m_destroyed && go.m_activeInHierarchy && go.name == name) return go;
            }
            return null;
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in m_components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed) continue;
                var m = FindMethod(c.GetType(), methodName);
                // A component without the method is skipped silently, unlike Unity, whose default
                // SendMessage logs an error when no component on the object has a receiver.
                if (m == null) continue;
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
        }

        internal static MethodInfo FindMethod(Type type, string methodName)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length <= 1);
                if (m != null) return m;
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            foreach (var child in m_transform.m_children.ToArray()) child.gameObject.DestroyNow();
            if (m_activeInHierarchy)
            {
                m_activeInHierarchy = false;
                foreach (var c in m_components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_destroyed) mb.Deactivate();
                }
            }
            foreach (var c in m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed) mb.CallDestroy();
                c.m_destroyed = true;
            }
            m_transform.SetParentInternal(null, false);
            s_all.Remove(this);
            base.DestroyNow();
        }
    }
}

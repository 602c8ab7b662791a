// Stand-in for UnityEngine.Object (Unity engine): names, Unity's null for destroyed objects,
// Instantiate as a deep copy of a hierarchy, Destroy at the end of the frame, FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_name = "";
        internal bool m_destroyed;

        public string name
        {
            get { return NameOf(); }
            set { SetName(value); }
        }

        internal virtual string NameOf() { return m_name; }
        internal virtual void SetName(string value) { m_name = value; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() { return base.GetHashCode(); }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        /// <summary>The active objects or components of the type, oldest first.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in GameObject.s_all.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.m_components)
                {
                    if (c is T t && !c.m_destroyed) found.Add(t);
                }
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null, true);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;

            var map = new Dictionary<Object, Object>();
            GameObject copy = Cloner.CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParentInternal(parent, worldPositionStays && parent != null);
            if (parent == null)
            {
                copy.transform.localPosition = source.transform.position;
            }
            foreach (var pair in map) Cloner.CopyFields(pair.Key, pair.Value, map);
            Serialization.FillHierarchy(copy);
            copy.RefreshActive();
            if (original is GameObject) return copy as T;
            return (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object marks its root here; in Unity the call works only on root objects or
            // on components of root objects.
            if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
        }

        internal virtual void DestroyNow()
        {
            m_destroyed = true;
        }
    }

    /// <summary>Copies a hierarchy the way Unity's serializer does: serialized fields only, with
    /// references into the copied hierarchy pointing at their copies.</summary>
    internal static class Cloner
    {
        internal static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false);
            copy.m_activeSelf = source.m_activeSelf;
            copy.tag = source.tag;
            map[source] = copy;
            Transform st = source.transform, ct = copy.transform;
            ct.m_localPosition = st.m_localPosition;
            ct.m_localScale = st.m_localScale;
            ct.m_localRotation = st.m_localRotation;
            map[st] = ct;
            foreach (var c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                map[c] = copy.AddComponentInternal(c.GetType(), false);
            }
            foreach (var child in st.m_children.ToArray())
            {
                if (child.gameObject.m_destroyed) continue;
                var childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParentInternal(ct, false);
            }
            return copy;
        }

        internal static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            if (from is GameObject || from is Transform) return;
            if (from is Behaviour b) ((Behaviour)to).m_enabled = b.m_enabled;
            foreach (var f in Serialization.SerializedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
            }
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object uo)
            {
                return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            }
            Type vt = value.GetType();
            if (vt.IsPrimitive || vt.IsEnum || value is string || value is Delegate) return value;
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(vt.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), vt.GetElementType(), map), i);
                return copy;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(vt);
                foreach (var item in (IList)value) list.Add(CopyValue(item, vt.GetGenericArguments()[0], map));
                return list;
            }
            if (vt.IsValueType && vt.Namespace == "UnityEngine") return value;
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(vt))
            {
                object copy = vt.IsValueType ? value : Activator.CreateInstance(vt, true);
                foreach (var f in Serialization.SerializedFields(vt))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(value), f.FieldType, map));
                }
                return copy;
            }
            return value;
        }
    }
}

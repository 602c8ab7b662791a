// Part of the Unity engine stand-in: what Unity's serializer would hold for a component. There is
// no scene or prefab file here, so a serialized reference that nobody set gets, before the
// component first wakes, a child object named after the field carrying the field's type (a
// GameObject, a Transform or a component), a serialized list or array starts empty and a string "".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly List<Type> s_filling = new List<Type>();

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or
        /// [NonSerialized], of a type Unity can serialize.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (s_fields.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) break;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!IsSerializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return s_fields[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        internal static void FillHierarchy(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb) Fill(mb);
            }
            foreach (var child in go.transform.m_children.ToArray()) FillHierarchy(child.gameObject);
        }

        /// <summary>Gives the unset serialized fields of a game script what an edited scene would
        /// hold. Scripts of the stand-ins themselves are left as they are.</summary>
        internal static void Fill(MonoBehaviour mb)
        {
            if (mb.m_filled) return;
            mb.m_filled = true;
            Type type = mb.GetType();
            if (type.Assembly == typeof(Object).Assembly || s_filling.Contains(type)) return;
            s_filling.Add(type);
            try
            {
                foreach (var f in SerializedFields(type))
                {
                    if (f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                    object value = f.GetValue(mb);
                    Type ft = f.FieldType;
                    if (value is Object uo && uo != null) continue;
                    if (value != null && !(value is Object)) continue;
                    if (ft == typeof(string)) f.SetValue(mb, "");
                    else if (ft.IsArray) f.SetValue(mb, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(mb, Activator.CreateInstance(ft));
                    else if (ft == typeof(GameObject) || ft == typeof(Transform) || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !s_filling.Contains(ft))
                    {
                        var child = new GameObject(f.Name, false);
                        child.transform.SetParentInternal(mb.transform, false);
                        if (ft == typeof(GameObject)) f.SetValue(mb, child);
                        else if (ft == typeof(Transform)) f.SetValue(mb, child.transform);
                        else
                        {
                            var c = child.AddComponentInternal(ft, true);
                            if (c is MonoBehaviour cm) Fill(cm);
                            f.SetValue(mb, c);
                        }
                        child.RefreshActive();
                    }
                }
            }
            finally
            {
                s_filling.Remove(type);
            }
        }
    }
}

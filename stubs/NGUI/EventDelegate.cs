// Stand-in for NGUI (Tasharen Entertainment's UI library): EventDelegate, the callback that
// buttons, triggers and tweens keep in their lists. It calls either a code delegate or a method
// found by name on a target script, with parameters read from an object's field or property when
// it runs. Target, method name and parameters are serialized fields, so a copied prefab's delegate
// calls the copy.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    /// <summary>One argument of the method: obj's field or property named field, or obj itself
    /// when field is empty, read when the delegate runs.</summary>
    [Serializable]
    public class Parameter
    {
        public UnityEngine.Object obj;
        public string field;

        internal object Value()
        {
            if (obj == null) return null;
            if (string.IsNullOrEmpty(field)) return obj;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, flags);
                if (f != null) return f.GetValue(obj);
                PropertyInfo p = t.GetProperty(field, flags);
                if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(obj);
            }
            Debug.LogError("EventDelegate: " + obj.GetType().Name + " has no field or property \"" + field + "\"");
            return null;
        }
    }

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [SerializeField] Parameter[] mParameters;

    Callback mCallback;
    MethodInfo mMethod;

    EventDelegate()
    {
    }

    /// <summary>Calls the given delegate. A named method of a script is also kept by name, so it
    /// survives a copy of the prefab holding it.</summary>
    public EventDelegate(Callback call)
    {
        mCallback = call;
        if (call != null && call.Target is MonoBehaviour mb && !call.Method.Name.Contains("<"))
        {
            mTarget = mb;
            mMethodName = call.Method.Name;
        }
    }

    /// <summary>Calls the method of that name on target (public or not), with one parameter slot
    /// per argument of the method.</summary>
    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
        MethodInfo m = FindMethod();
        if (m == null) Debug.LogError("EventDelegate: " + (target == null ? "null" : target.GetType().Name) + " has no method \"" + methodName + "\"");
        mParameters = new Parameter[m == null ? 0 : m.GetParameters().Length];
        for (int i = 0; i < mParameters.Length; i++) mParameters[i] = new Parameter();
    }

    /// <summary>The arguments passed to the method, one per parameter.</summary>
    public Parameter[] parameters
    {
        get
        {
            if (mParameters == null) mParameters = new Parameter[0];
            return mParameters;
        }
    }

    /// <summary>Runs the delegate; false when there was nothing to call.</summary>
    public bool Execute()
    {
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
        MethodInfo m = FindMethod();
        if (m == null)
        {
            Debug.LogError("EventDelegate: " + mTarget.GetType().Name + " has no method \"" + mMethodName + "\"");
            return false;
        }
        ParameterInfo[] info = m.GetParameters();
        var args = new object[info.Length];
        for (int i = 0; i < info.Length; i++)
        {
            object value = i < parameters.Length && parameters[i] != null ? parameters[i].Value() : null;
            args[i] = Convert(value, info[i].ParameterType);
        }
        try
        {
            m.Invoke(mTarget, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        return true;
    }

    /// <summary>Adds the delegate to the list unless the list already holds the same call.</summary>
    public static void Add(List<EventDelegate> list, EventDelegate ev)
    {
        if (list == null || ev == null) return;
        foreach (var existing in list)
        {
            if (Same(existing, ev)) return;
        }
        list.Add(ev);
    }

    /// <summary>Runs every delegate of the list in order.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var ev in list.ToArray())
        {
            if (ev != null) ev.Execute();
        }
    }

    MethodInfo FindMethod()
    {
        if (mMethod != null && mMethod.DeclaringType.IsInstanceOfType(mTarget) && mMethod.Name == mMethodName) return mMethod;
        mMethod = null;
        if (ReferenceEquals(mTarget, null) || string.IsNullOrEmpty(mMethodName)) return null;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
        {
            foreach (var m in t.GetMethods(flags))
            {
                if (m.Name == mMethodName)
                {
                    mMethod = m;
                    break;
                }
            }
        }
        return mMethod;
    }

    static object Convert(object value, Type type)
    {
        if (value == null || value is UnityEngine.Object uo && uo == null)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        if (type.IsInstanceOfType(value)) return value;
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return System.Convert.ChangeType(value, type);
        return value;
    }

    static bool Same(EventDelegate a, EventDelegate b)
    {
        if (ReferenceEquals(a, b)) return true;
        if (a == null || b == null) return false;
        if (a.mCallback != null || b.mCallback != null)
        {
            return a.mCallback != null && b.mCallback != null && a.mCallback.Equals(b.mCallback);
        }
        return !ReferenceEquals(a.mTarget, null) && ReferenceEquals(a.mTarget, b.mTarget) && a.mMethodName == b.mMethodName;
    }
}

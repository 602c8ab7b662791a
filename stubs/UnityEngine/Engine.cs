// Part of the Unity engine stand-in: the player loop that Unity runs and the host steps here.
// A frame runs Start for new scripts, Update, the coroutines waiting on a frame or on time, the
// end-of-frame coroutines, then destroys what was destroyed during it; Time moves on by a fixed
// delta. Exceptions in scripts are logged as Unity logs them and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Running scripts, coroutines and timed destroys live in static lists. Step walks these lists
    /// in a fixed order each frame and copies each one first, so callbacks may add or remove
    /// entries. Scripts join through Register whenever they become enabled and leave once
    /// destroyed. Message looks up a callback by name and argument types on the script's class and
    /// on its bases below MonoBehaviour, caches the result (misses included), and logs any
    /// exception the callback throws. A coroutine runs at once up to its first yield and then
    /// resumes from Step when its wait ends; one that yields another coroutine resumes when that
    /// one finishes.
    /// </summary>
    public static class Engine
    {
        /// <summary>Seconds a frame lasts.</summary>
        public static float FrameTime = 1f / 30f;

        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_destroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        internal static int s_frame;

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            s_frame++;
            Time.s_time += FrameTime;
            Time.s_unscaledTime += FrameTime;

            foreach (var mb in s_behaviours.ToArray())
            {
                if (mb.m_onEnabled && !mb.m_started && !mb.m_destroyed)
                {
                    mb.m_started = true;
                    Message(mb, "Start");
                }
            }
            foreach (var mb in s_behaviours.ToArray())
            {
                if (mb.m_onEnabled && mb.m_started && !mb.m_destroyed) Message(mb, "Update");
            }
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.ReadyAfterUpdate()) c.Step();
            }
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.m_wait is WaitForEndOfFrame && c.m_waitFrame < s_frame + 1) c.Step();
            }
            foreach (var pair in s_destroy.ToArray())
            {
                if (pair.Value > Time.s_time + 1e-4f) continue;
                s_destroy.Remove(pair);
                pair.Key.DestroyNow();
            }
            s_behaviours.RemoveAll(mb => mb.m_destroyed);
            Input.EndFrame();
            SceneManager.LoadPending();
        }

        /// <summary>Runs frames until the given seconds of game time have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Tells every script that the application is paused or resumed.</summary>
        public static void Pause(bool paused)
        {
            foreach (var mb in s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_gameObject.m_activeInHierarchy) Message(mb, "OnApplicationPause", paused);
            }
        }

        /// <summary>Destroys every object but those kept with DontDestroyOnLoad (all of them when
        /// everything is set), as loading a scene does.</summary>
        public static void DestroyScene(bool everything = false)
        {
            foreach (var go in GameObject.s_all.ToArray())
            {
                if (go.transform.m_parent == null && (everything || !go.m_dontDestroy)) go.DestroyNow();
            }
            s_behaviours.RemoveAll(mb => mb.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_owner.m_destroyed);
            s_destroy.RemoveAll(p => p.Key.m_destroyed);
        }

        internal static void Register(MonoBehaviour mb)
        {
            if (!s_behaviours.Contains(mb)) s_behaviours.Add(mb);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_destroy.Add(new KeyValuePair<Object, float>(obj, Time.s_time + t));
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            c.Step();
            return c;
        }

        internal static void Message(MonoBehaviour mb, string method, params object[] args)
        {
            Type type = mb.GetType();
            string key = type.AssemblyQualifiedName + "." + method;
            if (!s_methods.TryGetValue(key, out var m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, args.Select(a => a.GetType()).ToArray(), null);
                }
                s_methods[key] = m;
            }
            if (m == null) return;
            try
            {
                m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public void Reset() { }
    }

    /// <summary>A running coroutine; a coroutine that yields another waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        readonly IEnumerator m_routine;
        internal object m_wait;
        internal int m_waitFrame;
        float m_resumeTime;
        bool m_done;
        readonly List<Coroutine> m_waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
            owner.m_coroutines.Add(this);
            Engine.s_coroutines.Add(this);
        }

        internal bool ReadyAfterUpdate()
        {
            if (m_done || m_waitFrame >= Engine.s_frame) return false;
            if (m_wait == null) return true;
            if (m_wait is WaitForSeconds) return Time.s_time + 1e-4f >= m_resumeTime;
            if (m_wait is CustomYieldInstruction cy) return !cy.keepWaiting;
            if (m_wait is Coroutine || m_wait is WaitForEndOfFrame) return false;
            return true;
        }

        internal void Step()
        {
            while (!m_done)
            {
                bool more;
                try
                {
                    more = m_routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (!more) { Finish(); return; }
                object y = m_routine.Current;
                m_wait = y;
                m_waitFrame = Engine.s_frame;
                if (y is WaitForSeconds w)
                {
                    m_resumeTime = Time.s_time + w.m_Seconds;
                    return;
                }
                if (y is CustomYieldInstruction) return;
                if (y is IEnumerator nested)
                {
                    y = m_wait = new Coroutine(m_owner, nested);
                    ((Coroutine)y).Step();
                }
                if (y is Coroutine child)
                {
                    if (child.m_done) continue;
                    child.m_waiters.Add(this);
                }
                return;
            }
        }

        void Finish()
        {
            m_done = true;
            m_owner.m_coroutines.Remove(this);
            Engine.s_coroutines.Remove(this);
            foreach (var w in m_waiters.ToArray())
            {
                if (!w.m_done && w.m_wait == this) w.Step();
            }
        }

        internal void Stop()
        {
            m_done = true;
            m_owner.m_coroutines.Remove(this);
            Engine.s_coroutines.Remove(this);
        }
    }

    public static class Time
    {
        internal static float s_time;
        internal static float s_unscaledTime;

        public static float deltaTime { get { return Engine.FrameTime; } }

        public static float unscaledDeltaTime { get { return Engine.FrameTime; } }

        public static float time { get { return s_time; } }

        public static float unscaledTime { get { return s_unscaledTime; } }

        public static int frameCount { get { return Engine.s_frame; } }
    }
}

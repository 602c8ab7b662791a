using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test runs as a new process of the game would: an empty engine, the game's
    /// static state as it starts, and its own persistent folder for stored values.</summary>
    public abstract unsafe class Harness : IDisposable
    {
        protected readonly string PersistentPath;

        protected Harness()
        {
            PersistentPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", PersistentPath);
            NewProcess();
        }

        /// <summary>Ends the running game and gives the game's static fields the values a new process
        /// starts with, so the next start reads everything from storage as a new process does. The
        /// runtime runs a static constructor only once, so it is called here through its code
        /// pointer.</summary>
        protected static void NewProcess()
        {
            Net_ST.I.Exit();
            Engine.DestroyScene(true);
            G.Store.AnswerPaidForTest(false);
            var types = typeof(GameStart).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters).ToList();
            foreach (var field in types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
            {
                if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            foreach (Type type in types.Where(t => t.TypeInitializer != null))
            {
                ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
            }
        }

        /// <summary>Steps frames until the condition holds, failing after the given game seconds.</summary>
        protected static void StepUntil(Func<bool> condition, float seconds = 30f)
        {
            for (float t = 0; !condition(); t += Engine.FrameTime)
            {
                Assert.True(t < seconds, "timed out");
                Engine.Step();
            }
        }

        public virtual void Dispose()
        {
            NewProcess();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            try { Directory.Delete(PersistentPath, true); } catch (IOException) { }
        }
    }
}

using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test runs on an empty engine, with its own persistent folder for stored
    /// values.</summary>
    public abstract class Harness : IDisposable
    {
        protected readonly string PersistentPath;

        protected Harness()
        {
            PersistentPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", PersistentPath);
            Engine.DestroyScene(true);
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
            Engine.DestroyScene(true);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            try { Directory.Delete(PersistentPath, true); } catch (IOException) { }
        }
    }
}

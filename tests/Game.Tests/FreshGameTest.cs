using System;
using System.Linq;
using System.Reflection.Emit;
using Xunit;

namespace Game.Tests
{
    /// <summary>A GameTest whose new processes start from the game's static state as it starts.
    /// On .NET 10 the TypeInitializer.Invoke of Harness.NewProcess no longer runs a static
    /// constructor that has run once, so statics (selection indexes, caches, the back key's object)
    /// would carry over from test to test and across Restart; here each one is called again.</summary>
    public abstract class FreshGameTest : GameTest
    {
        protected FreshGameTest()
        {
            Fresh();
        }

        protected static void Fresh()
        {
            foreach (Type type in typeof(GameStart).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters && t.TypeInitializer != null))
            {
                var rerun = new DynamicMethod("cctor", null, Type.EmptyTypes, type.Module, true);
                ILGenerator il = rerun.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                ((Action)rerun.CreateDelegate(typeof(Action)))();
            }
        }

        protected new SceneMain Restart(bool online = false)
        {
            NewProcess();
            Fresh();
            return Boot(online);
        }

        public override void Dispose()
        {
            Fresh();
            base.Dispose();
        }
    }
}

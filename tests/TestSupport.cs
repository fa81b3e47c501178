// Test support: tests share the one engine world of the Unity stand-in, so they run one at a time,
// each from a reset engine with the project's static singletons cleared.
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NDBook.Tests
{
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            ResetStatics();
            UnityHost.Reset();
            ResetStatics();
        }

        public virtual void Dispose()
        {
            UnityHost.Reset();
            ResetStatics();
        }

        static void ResetStatics()
        {
            Type wrapped = typeof(MonoBehaviourWrappedSingleton<>).MakeGenericType(typeof(Events));
            foreach (string field in new[] { "m_self", "m_mono_behaviour", "m_game_object" })
            {
                wrapped.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        protected static bool Logged(string p_text)
        {
            return UnityHost.Log.Exists(e => e.Message.Contains(p_text));
        }
    }
}

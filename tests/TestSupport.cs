// Test support: tests share the one engine world of the Unity stand-in, so they run one at a time,
// each from a reset engine with the project's static singletons cleared.
using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>The player's scene without a book (camera, touch, manager, strokes and sound), where
        /// NDBManager starts the page that p_build instantiates at the first frame.</summary>
        protected static void LoadPageScene(float p_camera_size, Action p_build)
        {
            UnityHost.RegisterScene("page", () =>
            {
                Camera cam = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
                cam.tag = "MainCamera";
                cam.orthographic = true;
                cam.orthographicSize = p_camera_size;
                cam.transform.position = new Vector3(0f, 0f, -10f);
                new GameObject("Touch", typeof(TouchDevice));
                new GameObject("Manager", typeof(NDBManager));
                new GameObject("Strokes", typeof(NDBStrokeProcessor));
                new GameObject("Sound", typeof(NDBSoundSystem));
                p_build();
            });
            UnityHost.LoadScene("page");
        }

        /// <summary>A child description whose prefab is an NDBObject with the components.</summary>
        protected static NDBObjectInstanceDesc Child(string p_name, Vector3 p_position, params Type[] p_components)
        {
            return new NDBObjectInstanceDesc
            {
                prefab = UnityHost.NewAsset(p_name, new[] { typeof(NDBObject) }.Concat(p_components).ToArray()),
                RuntimeId = Guid.NewGuid(), transformData = new TransformState { position = p_position }, actions = new List<NDBActionDesc>()
            };
        }

        protected static NDBObjectInstanceDesc State(string p_name) { NDBObjectInstanceDesc d = Child(p_name, Vector3.zero); d.isState = true; return d; }

        protected static bool Logged(string p_text)
        {
            return UnityHost.Log.Exists(e => e.Message.Contains(p_text));
        }
    }
}

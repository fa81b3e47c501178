// The authoring side (events providers, reflection lists, the visual editor helper)
// and the index resources generator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace NDBook.Tests
{
    /// <summary>An action whose event is not public; its attached actions still reach it.</summary>
    class QuietAction : INDBAction
    {
        readonly ActionsContainer m_on_done = new ActionsContainer();
        /// <summary>
        /// Private, and no part of INDBAction. The test below attaches an action under the name
        /// "OnDone" and expects it to run when Do raises this container.
        /// </summary>
        ActionsContainer OnDone { get { return m_on_done; } }
        /// <summary>
        /// Raises the container with the object Do got; its name is what shows as "[quiet]" in the
        /// log.
        /// </summary>
        public void Do(NDBObject p_obj) { OnDone.Raise(p_obj); }
    }

    /// <summary>
    /// Editor calls these tests need are registered once per run through EditorCall.
    /// </summary>
    public class AuthoringTests : EngineTest
    {
        /// <summary>
        /// The "message" parameter is set through the desc's indexer; a null message is accepted,
        /// as the timer desc below shows.
        /// </summary>
        static NDBActionDesc Desc(string p_type, string p_event, string p_message)
        {
            NDBActionDesc desc = new NDBActionDesc { ActionType = p_type, EventType = p_event };
            desc["message"] = p_message;
            return desc;
        }

        static void EditorCall(string p_name, Func<object, object> p_call)
        {
            // Registers only if the name is free, so a handler left by an earlier test is kept.
            if (!EditorConnector.CallIsRegistered(p_name)) EditorConnector.RegisterCall(p_name, p_call);
        }

        [Fact]
        public void AnimationEventRunsTheActionsTheEditorAttached()
        {
            // The hook hands back a clip's events.
            EditorCall("Editor.Animation.GetClipEvents", c => ((AnimationClip)c).events);
            AnimationClip clip = new AnimationClip { name = "hop", length = 0.3f };
            clip.AddEvent(new AnimationEvent { functionName = "ANIMATION_EVENT", stringParameter = "jump", time = 0.1f });
            clip.AddEvent(new AnimationEvent { functionName = "ANIMATION_EVENT", stringParameter = "land", time = 0.2f });
            // An event of another function and one with no string parameter; neither is exposed,
            // going by the list below.
            clip.AddEvent(new AnimationEvent { functionName = "Other", stringParameter = "skip", time = 0.5f });
            clip.AddEvent(new AnimationEvent { functionName = "ANIMATION_EVENT", time = 0.5f });
            GameObject prefab = UnityHost.NewAsset("frog", typeof(NDBObject), typeof(Animation), typeof(NDBAnimationEvents));
            prefab.animation.clip = clip;
            AnimationClip wave = new AnimationClip { name = "wave", length = 0.3f };
            wave.AddEvent(new AnimationEvent { functionName = "ANIMATION_EVENT", stringParameter = "wave", time = 0.1f });
            // A second clip added by name; its "wave" event is exposed too.
            prefab.animation.AddClip(wave, "wave");

            INDBEventsProvider frog = prefab.GetComponent<NDBObject>();
            // Ordinal sorting puts the "A:" names before the "On" ones.
            Assert.Equal("A:jump A:land A:wave OnActivated OnCreated OnDeactivated",
                string.Join(" ", frog.ExposedEvents.Select(e => e.EventName).OrderBy(n => n, StringComparer.Ordinal)));
            NDBActionDesc jump = Desc("Action_ToLog", "jump", "hop!"), created = Desc("Action_ToLog", "OnCreated", "born");
            frog.AddAction(jump);
            frog.AddAction(created);
            // No provider exposes this event, so it is only logged and the count below stays 2.
            frog.AddAction(Desc("Action_ToLog", "nowhere", ""));
            Assert.True(Logged("There is no provider for [nowhere] event"));
            // Animation events keep their actions on NDBAnimationEvents, object events on
            // NDBObject.
            Assert.Same(jump, prefab.GetComponent<NDBAnimationEvents>().m_actions.Single());
            Assert.Same(created, prefab.GetComponent<NDBObject>().Actions.Single());
            Assert.Equal(2, frog.AttachedActions.Count);

            GameObject live = null;
            // The scene has an NDBManager but no NDBPage, so OnPageStarted is broadcast by hand
            // below.
            UnityHost.RegisterScene("page", () =>
            {
                new GameObject("manager", typeof(NDBManager));
                live = (GameObject)Object.Instantiate(prefab);
            });
            UnityHost.LoadScene("page");
            live.BroadcastMessage("OnPageStarted", null, SendMessageOptions.DontRequireReceiver);
            // 20 frames carry the clip past the 0.1 s "jump" event.
            UnityHost.Step(20);
            Assert.True(Logged("[frog(Clone)]:'born'"));
            Assert.True(Logged("[frog(Clone)]:'hop!'"));
            // No exception may be logged along the way.
            Assert.DoesNotContain(UnityHost.Log, e => e.Type == LogType.Exception);

            frog.RemoveAction(jump);
            frog.RemoveAction(created);
            // Removal reaches both holders.
            Assert.Empty(frog.AttachedActions);
        }

        [Fact]
        public void ActionDescExposesTheEventsOfItsActionAndKeepsAttachedActionsInItsBytes()
        {
            // A StartTimer desc exposes its one event, OnTimer.
            INDBEventsProvider timer = Desc("Action_StartTimer", "OnTouch", null);
            Assert.Equal("OnTimer", timer.ExposedEvents.Single().EventName);
            // An action without events and an unknown type both give null, not an empty list.
            Assert.Null(((INDBEventsProvider)Desc("Action_ToLog", "OnTouch", "x")).ExposedEvents);
            Assert.Null(((INDBEventsProvider)Desc("No.Such", "OnTouch", "x")).ExposedEvents);
            timer.AddAction(Desc("Action_ToLog", "OnTimer", "tick"));

            // Reload is the round trip from ParametersTests; the attached tick survives it, and an
            // edit to the copy survives a second one.
            INDBEventsProvider copy = ParametersTests.Reload((NDBActionDesc)timer);
            NDBActionDesc tick = copy.AttachedActions.Single();
            tick["message"] = "tock";
            Assert.Equal("tock", ((INDBEventsProvider)ParametersTests.Reload((NDBActionDesc)copy)).AttachedActions.Single()["message"]);
            copy.RemoveAction(tick);
            Assert.Empty(copy.AttachedActions);
            // The second remove finds nothing and only logs the message below.
            copy.RemoveAction(tick);
            Assert.True(Logged("Try remove action that not exist within container"));
        }

        [Fact]
        public void AttachedActionReachesANonPublicEventOfItsAction()
        {
            // The type is given by its assembly-qualified name.
            NDBActionDesc quiet = new NDBActionDesc { ActionType = typeof(QuietAction).AssemblyQualifiedName };
            ((INDBEventsProvider)quiet).AddAction(Desc("Action_ToLog", "OnDone", "done"));
            // Do raises the private OnDone, and the attached ToLog prints the object's name.
            quiet.CreateActionInstance_Raw().Do(new GameObject("quiet", typeof(NDBObject)).GetComponent<NDBObject>());
            Assert.True(Logged("[quiet]:'done'"));
        }

        [Fact]
        public void InstanceDescKeepsTheSavedEventsOfItsInstance()
        {
            // An NDBTouchable instance exposes one event, OnTouch.
            NDBObjectInstanceDesc desc = new NDBObjectInstanceDesc { RuntimeInstance = new GameObject("button", typeof(NDBTouchable)) };
            INDBEventsProvider provider = desc;
            ((IGraphObject)provider.ExposedEvents.Single()).Position = new Vector2(3, 4);
            // The position set on the event desc just before is read back here, so the desc keeps
            // its event descs between reads.
            INDBEventDesc again = provider.ExposedEvents.Single();
            Assert.Equal("OnTouch", again.EventName);
            Assert.Equal(new Vector2(3, 4), ((IGraphObject)again).Position);
            // A plain instance exposes nothing, and the saved event descs are dropped.
            desc.RuntimeInstance = new GameObject("plain");
            Assert.Empty(provider.ExposedEvents);
            Assert.Empty(desc.eventsDesc);
            NDBActionDesc action = new NDBActionDesc();
            // An empty action desc can still be attached and removed.
            provider.AddAction(action);
            Assert.Same(action, provider.AttachedActions.Single());
            provider.RemoveAction(action);
            Assert.Empty(provider.AttachedActions);
        }

        [Fact]
        public void ReflectionListsVisibleActionsAndTheirEditableFields()
        {
            // Action_ToLog is listed under its display name, and the instancing stub is hidden.
            Assert.Contains(ReflectionHelper.AvailableActions, a => a.type == typeof(Action_ToLog) && a.name == "Print Text");
            Assert.DoesNotContain(ReflectionHelper.AvailableActions, a => a.type == typeof(NDBActionInstancingStub));
            // Name, description and default of each field, in order: Period, a float defaulting to
            // 1, and Repeats, an int defaulting to 1. Each description ends with its type in
            // brackets.
            Assert.Equal(new object[] { "Period", "Period of timer:[System.Single]", 1.0f, "Repeats", "Count of timer's intervals:[System.Int32]", 1 },
                ReflectionHelper.GetActionEditableFields(typeof(Action_StartTimer)).SelectMany(f => new[] { f.name, f.description, f.defaultValue }));
            // ChangeState's single field has no default.
            Assert.Null(ReflectionHelper.GetActionEditableFields(typeof(Action_ChangeState)).Single().defaultValue);
        }

        static NDBObjectInstanceDesc Child(GameObject p_prefab, Vector3 p_position)
        {
            // A description with a fresh RuntimeId at the given position.
            return new NDBObjectInstanceDesc { prefab = p_prefab, RuntimeId = Guid.NewGuid(), transformData = new TransformState { position = p_position } };
        }

        [Fact]
        public void EditedObjectTakesItsChildrenAlongAndTellsItsParent()
        {
            GameObject mid = UnityHost.NewAsset("mid", typeof(NDBObject));
            // Two levels: mid holds a leaf one unit up, and root holds mid one unit right.
            mid.GetComponent<NDBObject>().Children = new List<NDBObjectInstanceDesc> { Child(UnityHost.NewAsset("leaf", typeof(NDBObject)), Vector3.up) };
            NDBObject root = null;
            UnityHost.RegisterScene("edit", () =>
            {
                new GameObject("helper", typeof(VisualEditorHelper));
                root = new GameObject("root", typeof(NDBObject)).GetComponent<NDBObject>();
                root.Children = new List<NDBObjectInstanceDesc> { Child(mid, Vector3.right) };
            });
            UnityHost.LoadScene("edit");
            // One frame builds the instances.
            UnityHost.Step();
            Transform moved = root.ChildrenInstances[0].transform;
            Transform leaf = moved.GetComponent<NDBObject>().ChildrenInstances[0].transform;
            // The mid instance is moved directly, as an editor would move it.
            moved.position = new Vector3(3, 0, 0);
            UnityHost.Step();
            // Vector3 == compares within a tolerance, so float sums don't fail these checks. The
            // leaf follows its parent, and root's description takes the new position.
            Assert.True(leaf.position == new Vector3(3, 1, 0));
            Assert.True(root.Children[0].transformData.position == new Vector3(3, 0, 0));
        }
    }

    public class IndexResourcesTests : EngineTest
    {
        [Fact]
        public void GeneratorWritesAShotAndAnEntryPerPage()
        {
            // The generator gets a 2048 by 1536 project resolution.
            if (!EditorConnector.CallIsRegistered("ProjectSettings.GetResolution"))
                EditorConnector.RegisterCall("ProjectSettings.GetResolution", p => new Vector2(2048, 1536));
            // The generator writes to relative Assets/build/index paths. The test therefore makes
            // a fresh temp folder the current directory and restores the old one in finally.
            string old = Directory.GetCurrentDirectory(), dir = Path.Combine(Path.GetTempPath(), "ndb-index-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            try
            {
                List<NDBIndexResourcesGenerator.PageEntry> pages = new List<NDBIndexResourcesGenerator.PageEntry>();
                for (int i = 0; i < 2; i++)
                {
                    // Two pages, each with its own art prefab and asset path.
                    GameObject page = UnityHost.NewAsset("page" + i, typeof(NDBPage));
                    page.GetComponent<NDBPage>().PagePrefab = UnityHost.NewAsset("art" + i);
                    pages.Add(new NDBIndexResourcesGenerator.PageEntry { Prefab = page, AssetPath = "Assets/page" + i + ".prefab" });
                }
                GameObject generator = null;
                UnityHost.RegisterScene("index", () =>
                {
                    // A camera tagged MainCamera for the shots.
                    new GameObject("camera", typeof(Camera)).tag = "MainCamera";
                    generator = new GameObject("generator", typeof(NDBIndexResourcesGenerator));
                    generator.GetComponent<NDBIndexResourcesGenerator>().Pages = pages;
                });
                UnityHost.LoadScene("index");
                // 12 frames for both pages; the generator is then destroyed and one more frame
                // runs before the files are read.
                UnityHost.Step(12);
                Object.Destroy(generator);
                UnityHost.Step();

                XmlDocument xml = new XmlDocument();
                xml.Load("Assets/build/index/index-resources.xml");
                // One page-entry per page, in the order of Pages.
                XmlNodeList entries = xml.SelectNodes("/index_resources/page-entry");
                Assert.Equal(2, entries.Count);
                for (int i = 0; i < 2; i++)
                {
                    XmlAttributeCollection a = entries[i].Attributes;
                    Assert.Equal(new[] { "Assets/build/index/page-screen" + i + ".png", "Assets/page" + i + ".prefab", i.ToString() },
                        new[] { a["texture"].Value, a["prefab"].Value, a["index"].Value });
                    byte[] png = File.ReadAllBytes(a["texture"].Value);
                    // Compares bytes 0 to 3 and 16 to 23 of each shot with fixed values; the rest
                    // of the file is not checked.
                    Assert.Equal(new byte[] { 137, 80, 78, 71, 0, 0, 2, 0, 0, 0, 1, 128 }, png.Take(4).Concat(png.Skip(16).Take(8)));
                }
                // Nothing the generator made for its shots is left in the scene.
                Assert.Empty(Object.FindObjectsOfType(typeof(NDBPage)));
                Assert.DoesNotContain(Object.FindObjectsOfType(typeof(Transform)), t => t.name.StartsWith("Page ["));
            }
            finally
            {
                Directory.SetCurrentDirectory(old);
                Directory.Delete(dir, true);
            }
        }
    }
}

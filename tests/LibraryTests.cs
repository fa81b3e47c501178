// The event hub and the parameters storage with its encoders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace NDBook.Tests
{
    /// <summary>
    /// The root name "Book" becomes the prefix of each handler's event name, so Turn answers
    /// "Book.Turn". The two Ask handlers set EventName, which replaces the method name, so both
    /// answer plain "Ask". When both return a value, the test expects the result of the Priority 2
    /// handler and a logged warning that more than one handler returned a result.
    /// </summary>
    [EventHandlerRoot("Book")]
    public class LibHandler : MonoBehaviour
    {
        /// <summary>
        /// Records each call in the shared Calls list, so a test can see which sends reached it and
        /// in what order.
        /// </summary>
        [EventHandler] void Turn(int p_page) { EventsTests.Calls.Add("turn " + p_page); }
        [EventHandler(EventName = "Ask", Priority = 2)] string AskHigh() { return "high"; }
        [EventHandler(EventName = "Ask")] string AskLow() { return "low"; }
    }

    /// <summary>
    /// With no name given, the class name is used as the prefix, so Size answers
    /// "RootByClass.Size". Kept sets its own EventName and is sent as "Kept" with no prefix.
    /// </summary>
    [EventHandlerRoot]
    class RootByClass
    {
        [EventHandler] int Size() { return 7; }
        /// <summary>
        /// DontUnload keeps this handler subscribed after the hub unloads, as
        /// OnlyDontUnloadSubscriptionsOutliveTheHubsUnload checks.
        /// </summary>
        [EventHandler(EventName = "Kept", DontUnload = true)] void Kept() { EventsTests.Calls.Add("kept"); }
    }

    /// <summary>
    /// InitializeSubscriber throws on this class because its handler takes two parameters.
    /// </summary>
    class TwoParameters
    {
        [EventHandler] void Both(int p_a, int p_b) { }
    }

    public class EventsTests : EngineTest
    {
        /// <summary>
        /// This list is static, so it is shared across all tests. The constructor clears it, and
        /// xUnit builds a new instance for each test, so every test starts with an empty list.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        public EventsTests() { Calls.Clear(); }

        [Fact]
        public void SceneHandlersAnswerUntilTheSceneGoes()
        {
            // Loading this scene creates the auto-subscriber next to LibHandler, which registers
            // LibHandler's handlers for as long as the scene lives.
            UnityHost.RegisterScene("events", () => new GameObject("h", typeof(EventsAutoSubscriber), typeof(LibHandler)));
            UnityHost.RegisterScene("next", () => { });
            UnityHost.LoadScene("events");
            Events.Self.Send("Book.Turn", 3);
            Assert.Equal("high", Events.Self.SendR<string>("Ask"));
            Assert.True(Logged("More than one handler return result"));
            // After the level change and one step, the scene's handlers are gone, so the next send
            // throws. That is also why only "turn 3" is recorded.
            Application.LoadLevel("next");
            UnityHost.Step();
            Assert.Throws<EventNotHandled>(() => Events.Self.Send("Book.Turn", 4));
            Assert.Equal(new[] { "turn 3" }, Calls);
        }

        [Fact]
        public void ReceiversMustMatchNameAndExactTypes()
        {
            Events ev = Events.Self;
            // With no receiver, the exception carries the event name, the result type and the
            // parameter type that were asked for.
            EventNotHandled e = Assert.Throws<EventNotHandled>(() => ev.SendR<int, string>("Count", "abc"));
            Assert.Equal(new object[] { "Count", typeof(int), typeof(string) }, new object[] { e.EventName, e.TypeOfResult, e.TypeOfParameter });
            // DontRequireReceiver turns a missing receiver into default(int), which is 0, instead
            // of throwing.
            Assert.Equal(0, ev.SendR<int, string>("Count", "abc", SendEventOptions.DontRequireReceiver));
            ev.Subscribe<int, string>("Count", s => s.Length);
            // The subscriber was registered for a string parameter. Sending with the parameter
            // type object fails even though a string is an object, so types must match exactly.
            Assert.Throws<EventNotHandled>(() => ev.SendR<int, object>("Count", "abc"));
            Assert.Equal(3, ev.SendR<int, string>("Count", "abc"));
        }

        [Fact]
        public void AttributeNamesTakeTheRootOrTheClassName()
        {
            // A class marked with EventHandlerRoot gives a non-null subscriber. A plain object
            // gives null, and a two-parameter handler makes the call throw.
            Assert.NotNull(Events.Self.InitializeSubscriber(new RootByClass()));
            Assert.Equal(7, Events.Self.SendR<int>("RootByClass.Size"));
            Events.Self.Send("Kept");
            Assert.Equal(new[] { "kept" }, Calls);
            Assert.Null(Events.Self.InitializeSubscriber(new object()));
            Assert.Throws<Exception>(() => Events.Self.InitializeSubscriber(new TwoParameters()));
        }

        [Fact]
        public void SendAsyncAnswersOnceFromAnAsyncOrASyncHandler()
        {
            Events ev = Events.Self;
            List<string> got = new List<string>();
            Events.EventHandler<string> answer = s => got.Add(s);
            // With no handler and DontRequireReceiver, the answer callback is still called, with
            // null. That null is the first entry the test expects.
            ev.SendAsync<string, int>("Name", 1, answer, SendEventOptions.DontRequireReceiver);
            Assert.Throws<EventNotHandled>(() => ev.SendAsync<string, int>("Name", 1, answer));
            // A synchronous handler's return value is passed to the answer callback, giving
            // "sync2".
            ev.Subscribe<string, int>("Name", n => "sync" + n);
            ev.SendAsync<string, int>("Name", 2, answer);
            // Once an async handler is also subscribed, the send answers once, with "async3" only,
            // not with both results.
            ev.SubscribeAsync<string, int>("Name", p => p.ResultHandler("async" + p.Value));
            ev.SendAsync<string, int>("Name", 3, answer);
            // A handler with a VoidType result passes null, and the answer callback still runs,
            // adding "done".
            ev.SubscribeAsync<VoidType, int>("Done", p => p.ResultHandler(null));
            ev.SendAsync<VoidType, int>("Done", 4, v => got.Add("done"));
            Assert.Equal(new[] { null, "sync2", "async3", "done" }, got);
        }

        [Fact]
        public void UnsubscribingInASendIsDeferredToTheNextUpdate()
        {
            IEventSubscriber first = null;
            // first is assigned before the lambda runs, so the handler can unsubscribe itself
            // during its own call.
            first = Events.Self.Subscribe("Tick", () => { Calls.Add("a"); first.Unsubscribe(); });
            Events.Self.Subscribe("Tick", () => Calls.Add("b"));
            Events.Self.Send("Tick");
            Events.Self.Send("Tick");
            Assert.Equal(new[] { "a", "b", "b" }, Calls);
            // Reads the hub's private "subscribers" dictionary by reflection. The Tick list still
            // holds two entries after the unsubscribe even though "a" has stopped answering. Its
            // removal happens on the next update step, which leaves one entry.
            IDictionary lists = (IDictionary)typeof(Events).GetField("subscribers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Events.Self);
            Assert.Equal(2, ((IList)lists["Tick"]).Count);
            UnityHost.Step();
            Assert.Equal(1, ((IList)lists["Tick"]).Count);
        }

        [Fact]
        public void SubscribingInASendAnswersFromTheNextSend()
        {
            // The Calls.Count == 0 guard adds the "late" subscriber on the first send only. The
            // expected "a", "a", "late" shows that a subscriber added during a send is not called
            // until the following send.
            Events.Self.Subscribe("Tick", () => { if (Calls.Count == 0) Events.Self.Subscribe("Tick", () => Calls.Add("late")); Calls.Add("a"); });
            Events.Self.Send("Tick");
            Events.Self.Send("Tick");
            Assert.Equal(new[] { "a", "a", "late" }, Calls);
        }

        [Fact]
        public void OnlyDontUnloadSubscriptionsOutliveTheHubsUnload()
        {
            Events.Self.InitializeSubscriber(new RootByClass());
            // DontUnload(true) on a code subscription matches DontUnload = true on an attribute
            // handler: both survive the unload below.
            Events.Self.Subscribe("Also", () => Calls.Add("also")).DontUnload(true);
            // The hub hears of an unload when its holder is disabled.
            Object.FindObjectOfType<WrappedSingletonComponent>().gameObject.SetActive(false);
            Events.Self.Send("Kept");
            Events.Self.Send("Also");
            // RootByClass.Size had no DontUnload flag, so after the unload it has no receiver and
            // returns the default 0.
            Assert.Equal(0, Events.Self.SendR<int>("RootByClass.Size", SendEventOptions.DontRequireReceiver));
            Assert.Equal(new[] { "kept", "also" }, Calls);
        }
    }

    /// <summary>
    /// A custom parameter type. ReadFromStream must read Kind as a byte and then Count as a 32-bit
    /// int, in the same order WriteToStream writes them.
    /// </summary>
    public class Mark
    {
        public byte Kind;
        public int Count;
        public void WriteToStream(IStreamWriter p_writer) { p_writer.WriteByte(Kind); p_writer.WriteInt32(Count); }
        public static Mark ReadFromStream(IStreamReader p_reader) { return new Mark { Kind = p_reader.ReadByte(), Count = p_reader.ReadInt32() }; }
    }

    public class ParametersTests : EngineTest
    {
        /// <summary>Unity saves the holder with the storage's bytes only; a clone reads them back.</summary>
        internal static NDBActionDesc Reload(NDBActionDesc p_desc)
        {
            // The clone comes from Object.Instantiate, so the returned description is a different
            // object from p_desc. The caller asserts this with NotSame.
            GameObject holder = UnityHost.NewAsset("holder", typeof(ActionHolderHelper));
            holder.GetComponent<ActionHolderHelper>().EditedObject = p_desc;
            return ((GameObject)Object.Instantiate(holder)).GetComponent<ActionHolderHelper>().EditedObject;
        }

        [Fact]
        public void StoredParametersComeBackFromTheBytes()
        {
            // In the player all scripts share one assembly, where the custom type is found by name.
            ResolveEventHandler resolve = (s, a) => a.Name == typeof(Mark).FullName ? typeof(Mark).Assembly : null;
            // Removed in the finally block so the hook doesn't reach other tests. It returns
            // Mark's assembly only for Mark's full name.
            AppDomain.CurrentDomain.TypeResolve += resolve;
            try
            {
                NDBActionDesc desc = new NDBActionDesc();
                ParametersStorage nested = new ParametersStorage();
                // Covers the Unity vector types, a quaternion, a color, an int, a 3000-character
                // string and null, stored as p0 to p7.
                object[] values = { new Vector2(1, 2), new Vector3(3, 4, 5), new Vector4(6, 7, 8, 9), new Quaternion(0, 0.6f, 0, 0.8f),
                    new Color(0.1f, 0.2f, 0.3f, 0.4f), 12, new string('x', 3000), null };
                for (int i = 0; i < values.Length; i++) desc["p" + i] = values[i];
                desc["nested"] = nested;
                // "deep" is set after the nested storage is put into desc, and it still comes
                // back. So desc holds the nested storage itself rather than a copy taken at
                // assignment.
                nested["deep"] = Vector3.one;
                desc["mark"] = new Mark { Kind = 3, Count = 500 };
                // Stored after the nested and custom entries and checked last, so the test shows
                // that entries written after those values still read back.
                desc["after"] = "end";

                NDBActionDesc fresh = Reload(desc);
                // Changing a value on a reloaded description and reloading again checks that edits
                // made after a load are saved too. values[5] is updated to match.
                fresh["p5"] = 13;
                NDBActionDesc copy = Reload(fresh);
                Assert.NotSame(desc, copy);
                values[5] = 13;
                for (int i = 0; i < values.Length; i++) Assert.Equal(values[i], copy["p" + i]);
                // p7 holds null but still counts as a stored parameter.
                Assert.True(copy.ContainsParameter("p7"));
                Assert.False(copy.ContainsParameter("missing"));
                Assert.Equal(Vector3.one, ((ParametersStorage)copy["nested"])["deep"]);
                Mark mark = (Mark)copy["mark"];
                Assert.Equal(new[] { 3, 500 }, new[] { (int)mark.Kind, mark.Count });
                Assert.Equal("end", copy["after"]);

                ((ParametersStorage)copy["nested"])["deep"] = Vector3.zero;
                // An edit inside the nested storage of a loaded copy survives the next reload.
                Assert.Equal(Vector3.zero, ((ParametersStorage)Reload(copy)["nested"])["deep"]);
            }
            finally
            {
                AppDomain.CurrentDomain.TypeResolve -= resolve;
            }
        }

        [Theory]
        [InlineData("Vector9", "Encoder for [Vector9] isn't registered")]
        [InlineData("#custom", "There is no [No.Such] type")]
        public void UnknownEncodingsAreRefused(string p_tag, string p_error)
        {
            RWStream stream = new RWStream();
            // Writes an encoding tag followed by a type name. "Vector9" fails on the tag itself,
            // while "#custom" is accepted as a tag and then fails on the unknown type name.
            RWHelper.ScopedWrite(stream, w => { w.WriteObj(p_tag); w.WriteObj("No.Such"); });
            object decoded = null;
            // Assert.Throws requires the exact type Exception, not a subclass.
            Exception e = Assert.Throws<Exception>(() => RWHelper.ScopedRead(stream, r => decoded = ParametersSerializationManager.DecodeValue(r)));
            Assert.Contains(p_error, e.Message);
        }

        [Fact]
        public void ValuesGoToTextAndBack()
        {
            object[] values = { 5, 1.5f, true, "at 10:30", new Vector2(1.5f, 2), new Vector3(1, 2, 3), new Vector4(1, 2, 3, 4),
                new Color(0.5f, 0.25f, 1, 1), Guid.NewGuid(), SoundChannelType.Announcer, null };
            // A machine whose culture writes a decimal comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // With a culture that writes a decimal comma, the round trip of floats, vectors and
            // colors must not depend on the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                foreach (object value in values)
                {
                    Assert.Equal(value, ValueToStringEncoder.DecodeValue(ValueToStringEncoder.EncodeValue(value)));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // An encoded value is the type's full name, a colon and the value. Null is encoded as
            // "NULL".
            Assert.Equal("System.Int32:5", ValueToStringEncoder.EncodeValue(5));
            Assert.Equal("NULL", ValueToStringEncoder.EncodeValue(null));
            string path = "1:" + Guid.NewGuid();
            // An NDBInstanceId round-trips with its encodedPath unchanged.
            Assert.Equal(path, ((NDBInstanceId)ValueToStringEncoder.DecodeValue(ValueToStringEncoder.EncodeValue(new NDBInstanceId(path)))).encodedPath);
            // System.Object has no text decoding, so decoding it throws.
            Assert.Throws<Exception>(() => ValueToStringEncoder.DecodeValue("System.Object:x"));
        }
    }
}

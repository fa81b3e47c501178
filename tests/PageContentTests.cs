// Page content inside a page that the player's scene has loaded and
// started: NDBObject graphs, actions, touch, page text and component initializers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace NDBook.Tests
{
    /// <summary>An action that asks for instancing and counts its runs in its own field.</summary>
    [NDBActionDesc(name = "Count", requireInstancing = true)]
    public class CountingAction : INDBAction
    {
        /// <summary>
        /// Shared across every instance, so each run leaves its own instance's count here. A list
        /// of all 1s shows that each run came from a fresh instance. A reused instance would give
        /// 1, 2, and so on.
        /// </summary>
        public static List<int> Runs = new List<int>();
        /// <summary>
        /// Per-instance counter. It starts at 0 on each new instance, so the first Do on an
        /// instance always records 1.
        /// </summary>
        int m_runs;
        public void Do(NDBObject p_obj) { Runs.Add(++m_runs); }
    }

    /// <summary>
    /// Each page test builds a page prefab from instance descriptions, plays it in the player's
    /// scene and checks logged messages, active flags, positions and playing audio.
    /// </summary>
    public class PageContentTests : EngineTest
    {
        /// <summary>
        /// Time source whose current time the test sets by hand through T, so the highlight
        /// processor can be stepped at chosen times without real frames.
        /// </summary>
        class Clock : ITimeSource { public float T; public float CurrentTime { get { return T; } } }

        /// <summary>
        /// Builds an action description from its action and event type names plus parameters given
        /// as alternating name and value. For example, ("message", "hi", "isWarning", true) sets
        /// two entries.
        /// </summary>
        static NDBActionDesc Act(string p_type, string p_event, params object[] p_params)
        {
            NDBActionDesc desc = new NDBActionDesc { ActionType = p_type, EventType = p_event };
            for (int i = 0; i < p_params.Length; i += 2) desc[(string)p_params[i]] = p_params[i + 1];
            return desc;
        }

        /// <summary>
        /// A log action. Its messages show up as "[object name]:'message'", which is the form every
        /// assertion on Messages compares against.
        /// </summary>
        static NDBActionDesc Say(string p_event, string p_message) { return Act("Action_ToLog", p_event, "message", p_message); }

        /// <summary>
        /// The page root carries both NDBObject and NDBPage and gets an empty "controls" prefab.
        /// Its children keep the order of p_children, which is the index Instance later uses.
        /// </summary>
        static GameObject PagePrefab(params NDBObjectInstanceDesc[] p_children)
        {
            GameObject root = UnityHost.NewAsset("page", typeof(NDBObject), typeof(NDBPage));
            root.GetComponent<NDBPage>().PagePrefab = UnityHost.NewAsset("controls");
            root.GetComponent<NDBObject>().Children = p_children.ToList();
            return root;
        }

        /// <summary>The player's scene without a book, where NDBManager starts the page itself at the
        /// first frame, with the page instantiated in it.</summary>
        static NDBObject Play(GameObject p_prefab)
        {
            // The page is instantiated inside the scene-load callback so it exists in the loaded
            // scene when NDBManager starts it.
            GameObject page = null;
            LoadPageScene(5f, () => page = (GameObject)Object.Instantiate(p_prefab));
            return page.GetComponent<NDBObject>();
        }

        /// <summary>
        /// ChildrenInstances is indexed in the same order as the Children descriptions, so index 0
        /// is the first description passed to PagePrefab.
        /// </summary>
        static GameObject Instance(NDBObject p_parent, int p_index) { return p_parent.ChildrenInstances[p_index]; }

        /// <summary>
        /// A snapshot of the log's messages at the time of the call. Later messages need a fresh
        /// read.
        /// </summary>
        static string[] Messages { get { return UnityHost.Log.Select(e => e.Message).ToArray(); } }

        /// <summary>
        /// True when any audio source in the scene is playing a clip with that name, whichever
        /// object owns it.
        /// </summary>
        static bool Playing(string p_clip)
        {
            return Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().Any(s => s.isPlaying && s.clip.name == p_clip);
        }

        /// <summary>
        /// Passes when the two points are less than 0.05 apart. On failure it reports the actual
        /// point.
        /// </summary>
        static void Near(Vector3 p_expected, Vector3 p_actual) { Assert.True((p_expected - p_actual).magnitude < 0.05f, p_actual.ToString()); }

        static void AddClip(GameObject p_prefab, string p_name)
        {
            // Every clip added this way lasts one second.
            p_prefab.GetComponent<Animation>().AddClip(new AnimationClip { name = p_name, length = 1f }, p_name);
        }

        /// <summary>
        /// Each sound entry gets a one-second clip named after the sound, so Playing can find it by
        /// that name.
        /// </summary>
        static List<NDBSoundsHost.SoundEntry> Sounds(params string[] p_names)
        {
            return p_names.Select(n => new NDBSoundsHost.SoundEntry { SoundName = n, Clip = UnityHost.NewAudioClip(n, 1f) }).ToList();
        }

        static void TapOn(Vector3 p_world)
        {
            // Taps are given in screen pixels, so the world point goes through the main camera
            // first.
            Vector3 p = Camera.main.WorldToScreenPoint(p_world);
            Program.Tap(p.x, p.y);
        }

        // ------------------------------------------------------------------ page objects

        [Fact]
        public void PageBuildsLaysOutAndStartsItsObjects()
        {
            // G is placed under A at local (1, 0, 0), so its world position depends on A's
            // rotation and on the page's scale.
            NDBObjectInstanceDesc a = Child("A", new Vector3(1f, 2f, 0f)), g = Child("G", new Vector3(1f, 0f, 0f));
            NDBObjectInstanceDesc s1 = State("S1"), s2 = State("S2"), h = Child("H", Vector3.zero);
            // Rotates A by 90 degrees about z, which turns G's local x offset into a world y
            // offset.
            a.transformData.rotation = Quaternion.Euler(0f, 0f, 90f);
            a.prefab.GetComponent<NDBObject>().Children = new List<NDBObjectInstanceDesc> { g };
            // A hidden instance is built but left inactive, and it logs nothing afterwards.
            h.isVisible = false;
            foreach (NDBObjectInstanceDesc d in new[] { a, g, s1, s2, h })
            {
                d.actions.AddRange(new[] { Say("OnCreated", "created"), Say("OnActivated", "on"), Say("OnDeactivated", "off") });
            }
            GameObject prefab = PagePrefab(a, s1, s2, h);
            // With the page scaled by 2, A lands at (2, 4, 0). G's offset (1, 0, 0) becomes (2, 0,
            // 0) after scaling and (0, 2, 0) after the rotation, giving (2, 6, 0).
            prefab.transform.localScale = Vector3.one * 2f;
            // S1 is the default state, so it starts active while its sibling state S2 starts
            // inactive.
            prefab.GetComponent<NDBObject>().DefaultState = new NDBRuntimeId { Id = s1.RuntimeId };

            NDBObject page = Play(prefab);
            GameObject A = Instance(page, 0), G = Instance(A.GetComponent<NDBObject>(), 0);
            GameObject S1 = Instance(page, 1), S2 = Instance(page, 2), H = Instance(page, 3);
            Near(new Vector3(2f, 4f, 0f), A.transform.position);
            Near(new Vector3(2f, 6f, 0f), G.transform.position);
            Assert.Equal(new[] { true, true, true, false, false }, new[] { A, G, S1, S2, H }.Select(o => o.activeSelf));

            // Over three frames every active object logs 'created' before any of them logs 'on',
            // in hierarchy order. Inactive S2 and hidden H log neither.
            UnityHost.Step(3);
            Assert.Equal(new[] { "A", "G", "S1" }.Select(n => "[" + n + "(Clone)]:'created'")
                .Concat(new[] { "A", "G", "S1" }.Select(n => "[" + n + "(Clone)]:'on'")), Messages);

            // Activating S2 first deactivates S1, so 'off' precedes 'on'. Skip(6) passes over the
            // six start-up messages.
            S2.GetComponent<NDBObject>().ActivateThisState();
            Assert.Equal(new[] { "[S1(Clone)]:'off'", "[S2(Clone)]:'on'" }, Messages.Skip(6));
            Assert.False(S1.activeSelf);
            Assert.True(S2.activeSelf);
        }

        [Fact]
        public void StatesSwitchOnlyAmongStatesAndHiddenStaysHidden()
        {
            NDBObjectInstanceDesc s1 = State("S1"), s2 = State("S2"), plain = Child("P", Vector3.zero);
            // The hidden state is also the default, so neither state is shown at start.
            s2.isVisible = false;
            foreach (NDBObjectInstanceDesc d in new[] { s1, s2 }) d.actions.AddRange(new[] { Say("OnActivated", "on"), Say("OnDeactivated", "off") });
            GameObject prefab = PagePrefab(s1, s2, plain);
            prefab.GetComponent<NDBObject>().DefaultState = new NDBRuntimeId { Id = s2.RuntimeId };
            NDBObject page = Play(prefab);
            UnityHost.Step();
            Assert.False(Instance(page, 0).activeSelf || Instance(page, 1).activeSelf);

            // Together these three calls log exactly one 'on' and one 'off' for S1, and leave it
            // inactive. Hidden S2 logs nothing, so no call shows it.
            page.ActivateState(s1.RuntimeId);
            page.ActivateState(s1.RuntimeId);
            page.ActivateState(Guid.NewGuid());
            Assert.Equal(new[] { "[S1(Clone)]:'on'", "[S1(Clone)]:'off'" }, Messages);
            Assert.False(Instance(page, 0).activeSelf);
            // ActivateThisState throws on an instance that is not a state.
            Assert.ThrowsAny<Exception>(() => Instance(page, 2).GetComponent<NDBObject>().ActivateThisState());
        }

        [Fact]
        public void InstanceIdsEncodePathsAndResolveFromTheContext()
        {
            NDBObjectInstanceDesc a = Child("A", Vector3.zero), g = Child("G", Vector3.zero), b = Child("B", Vector3.zero);
            a.prefab.GetComponent<NDBObject>().Children = new List<NDBObjectInstanceDesc> { g };
            NDBObject page = Play(PagePrefab(a, b));
            NDBObject A = Instance(page, 0).GetComponent<NDBObject>(), B = Instance(page, 1).GetComponent<NDBObject>();
            NDBObject G = Instance(A, 0).GetComponent<NDBObject>();

            // The encoded path from B to its cousin G lists the runtime ids of A and G, joined by
            // ';', after a prefix.
            NDBInstanceId to_cousin = new NDBInstanceId(B, G);
            Assert.Equal("1:" + a.RuntimeId + ";" + g.RuntimeId, to_cousin.encodedPath);
            // Resolving the encoded path from B gives back the very instance G. The same works
            // upward, from G to the page.
            Assert.Same(G.gameObject, B.ResolveInstance(new NDBInstanceId(to_cousin.encodedPath)));
            Assert.Same(page.gameObject, G.ResolveInstance(new NDBInstanceId(new NDBInstanceId(G, page).encodedPath)));

            NDBObject stranger = new GameObject("stranger", typeof(NDBObject)).GetComponent<NDBObject>();
            // An object outside the page's hierarchy has no path to G, so building the id throws.
            Assert.ThrowsAny<Exception>(() => new NDBInstanceId(stranger, G));
        }

        // ------------------------------------------------------------------ actions

        [Fact]
        public void ActionsMadeFromDescriptionsActOnPageStart()
        {
            NDBObjectInstanceDesc s1 = State("S1"), s2 = State("S2");
            // Other carries an AudioSource with its own clip, while Actor plays through an
            // NDBSoundsHost. This lets the two PlaySound forms be told apart.
            NDBObjectInstanceDesc other = Child("Other", Vector3.zero, typeof(Animation), typeof(AudioSource));
            NDBObjectInstanceDesc actor = Child("Actor", Vector3.zero, typeof(Animation), typeof(NDBSoundsHost));
            AddClip(actor.prefab, "wave");
            AddClip(other.prefab, "jump");
            AudioSource source = other.prefab.GetComponent<AudioSource>();
            // With playOnAwake off, 'knock' can only play because an action started it.
            source.playOnAwake = false;
            source.clip = UnityHost.NewAudioClip("knock", 1f);
            NDBSoundsHost host = actor.prefab.GetComponent<NDBSoundsHost>();
            // With PlayOnStart off, host sounds play only when an action asks for them.
            host.PlayOnStart = false;
            host.Sounds = Sounds("a", "b");
            // Addresses Other through an encoded path of the same form checked in
            // InstanceIdsEncodePathsAndResolveFromTheContext.
            NDBInstanceId other_id = new NDBInstanceId("1:" + other.RuntimeId);
            actor.actions.AddRange(new[]
            {
                Act("Action_ToLog", "OnCreated", "message", "hello", "isWarning", true),
                Act("Action_ChangeState", "OnCreated", "stateId", new NDBInstanceId("1:" + s2.RuntimeId)),
                Act("Action_PlayAnimation", "OnCreated", "animationName", "wave"),
                Act("Action_PlayAnimation", "OnCreated", "animationName", "jump", "animatedObjectId", other_id),
                Act("Action_PlaySound", "OnCreated", "soundName", "b"),
                Act("Action_PlaySound", "OnCreated", "objectId", other_id),
                Act("Action_StartTimer", "OnCreated", "period", 0.1f, "repeats", 2, "#m_attached_actions", new List<NDBActionDesc> { Say("OnTimer", "tick") }),
            });
            GameObject prefab = PagePrefab(s1, s2, other, actor);
            // S1 starts as the default state. The ChangeState action then switches to S2, so index
            // 0 ends inactive and index 1 active.
            prefab.GetComponent<NDBObject>().DefaultState = new NDBRuntimeId { Id = s1.RuntimeId };

            NDBObject page = Play(prefab);
            UnityHost.Step();
            Assert.Contains(UnityHost.Log, e => e.Type == LogType.Warning && e.Message == "[Actor(Clone)]:'hello'");
            Assert.False(Instance(page, 0).activeSelf);
            Assert.True(Instance(page, 1).activeSelf);
            Assert.Equal("jump", Instance(page, 2).GetComponent<Animation>().playingClip);
            Assert.Equal("wave", Instance(page, 3).GetComponent<Animation>().playingClip);
            // The named PlaySound plays host entry 'b' but not 'a'. The PlaySound given only an
            // object id plays that object's own AudioSource clip.
            Assert.True(Playing("b") && Playing("knock") && !Playing("a"));
            UnityHost.Step(20);
            // After 20 more frames the timer has fired its attached OnTimer action exactly twice,
            // the count set by 'repeats'.
            Assert.Equal(2, Messages.Count(m => m == "[Actor(Clone)]:'tick'"));
        }

        [Fact]
        public void OnceOnlyActionsActOnceAndInstancedOnesStartAfresh()
        {
            // A bare object outside any page, so events are raised by hand and not by page start.
            NDBObject obj = new GameObject("o", typeof(NDBObject)).GetComponent<NDBObject>();
            NDBActionDesc once = Say("OnCreated", "once");
            once.ExecuteOnce = true;
            obj.OnCreated.AddAction(once.CreateActionInstance());
            // The action type is given by assembly-qualified name. CountingAction's descriptor
            // asks for instancing, so each run gets a new instance.
            obj.OnCreated.AddAction(Act(typeof(CountingAction).AssemblyQualifiedName, "OnCreated").CreateActionInstance());
            // Runs is static and outlives earlier tests, so it is cleared before raising.
            CountingAction.Runs.Clear();
            obj.OnCreated.Raise(obj);
            obj.OnCreated.Raise(obj);
            // ExecuteOnce keeps the first action to the first Raise only.
            Assert.Equal(new[] { "[o]:'once'" }, Messages);
            Assert.Equal(new[] { 1, 1 }, CountingAction.Runs);
        }

        [Fact]
        public void SoundActionPrefersTheSoundsHostsNamedEntryAndDoesNotRestartASource()
        {
            // A sound system in the scene, alongside the two sound-playing objects.
            new GameObject("Sound", typeof(NDBSoundSystem));
            GameObject hosted = new GameObject("hosted", typeof(NDBObject), typeof(NDBSoundsHost), typeof(AudioSource));
            hosted.audio.clip = UnityHost.NewAudioClip("own", 1f);
            hosted.GetComponent<NDBSoundsHost>().Sounds = Sounds("a", "b");
            GameObject plain = new GameObject("plain", typeof(NDBObject), typeof(AudioSource));
            plain.audio.clip = UnityHost.NewAudioClip("knock", 1f);

            Act("Action_PlaySound", "OnCreated", "soundName", "b").CreateActionInstance().Do(hosted.GetComponent<NDBObject>());
            Act("Action_PlaySound", "OnCreated", "soundName", "z").CreateActionInstance().Do(hosted.GetComponent<NDBObject>());
            // A sound name is looked up in the host's entries only. The object's own AudioSource
            // clip stays silent.
            Assert.True(Playing("b") && !Playing("a") && !Playing("own"));
            // An unknown name is logged.
            Assert.True(Logged("There is no sound [z]"));

            // Without a sound name, the action plays the object's own AudioSource clip.
            INDBAction knock = Act("Action_PlaySound", "OnCreated").CreateActionInstance();
            knock.Do(plain.GetComponent<NDBObject>());
            UnityHost.Step(10);
            knock.Do(plain.GetComponent<NDBObject>());
            // After the second Do the playback time is past 0.1 seconds, so a source that is
            // already playing is not restarted.
            Assert.True(plain.audio.isPlaying && plain.audio.time > 0.1f);
        }

        // ------------------------------------------------------------------ touch

        [Fact]
        public void TapsPickTouchablesOrTouchTheScreen()
        {
            // The ball sits at (2, 1, 0) with touch, animation, motion and sound parts, and a mesh
            // from which its collider is sized.
            NDBObjectInstanceDesc ball = Child("Ball", new Vector3(2f, 1f, 0f),
                typeof(NDBTouchable), typeof(Animation), typeof(NDBSimpleMotion), typeof(NDBSoundsHost), typeof(MeshFilter), typeof(MeshRenderer));
            // The mesh spans -0.5 to 0.5 in x and y. The collider asserted after the tap is 1 by 1
            // with depth 0.2.
            ball.prefab.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) } };
            AddClip(ball.prefab, "bounce");
            ball.prefab.GetComponent<Animation>().playAutomatically = false;
            ball.prefab.GetComponent<NDBTouchable>().AnimationName = "bounce";
            NDBSimpleMotion motion = ball.prefab.GetComponent<NDBSimpleMotion>();
            motion.PlayOnStart = false;
            motion.TargetLocalPosition = new Vector3(0f, 2f, 0f);
            NDBSoundsHost host = ball.prefab.GetComponent<NDBSoundsHost>();
            host.PlayOnStart = false;
            host.Sounds = Sounds("boing");
            ball.actions.Add(Say("OnTouch", "touched"));
            GameObject prefab = PagePrefab(ball);
            // Global events on the page let an empty-screen tap raise the page's OnTouchScreen
            // action.
            prefab.AddComponent<NDBGlobalEvents>();
            prefab.GetComponent<NDBObject>().Actions = new List<NDBActionDesc> { Say("OnTouchScreen", "screen") };
            NDBObject page = Play(prefab);
            List<GameObject> picked = new List<GameObject>();
            int strokes = 0;
            Events.Self.Subscribe<GameObject>("NDBook.Game.ObjectPicked", o => picked.Add(o));
            Events.Self.Subscribe("NDBook.Stroke.Stoped", () => strokes++);
            GameObject Ball = Instance(page, 0);

            // (2.4, 1.4) lies inside the ball's 1 by 1 box around (2, 1).
            TapOn(new Vector3(2.4f, 1.4f, 0f));
            Assert.Equal(new Vector3(1f, 1f, 0.2f), Ball.GetComponent<BoxCollider>().size);
            Assert.Equal(new[] { "[Ball(Clone)]:'touched'" }, Messages);
            Assert.Equal("bounce", Ball.animation.playingClip);
            // The single tap starts the touchable's animation, the motion and the host's sound,
            // and it reports the ball as picked. No stroke-stopped event is raised.
            Assert.True(Ball.GetComponent<NDBSimpleMotion>().IsProcessed && Playing("boing"));
            Assert.Equal(new[] { Ball }, picked);
            Assert.Equal(0, strokes);

            // A tap away from the ball logs the screen action one frame later. It reports a null
            // pick and one stroke stop.
            TapOn(new Vector3(-3f, -3f, 0f));
            UnityHost.Step();
            Assert.Equal("[page(Clone)]:'screen'", Messages.Last());
            Assert.Equal(new[] { Ball, null }, picked);
            Assert.Equal(1, strokes);
        }

        // ------------------------------------------------------------------ page text

        [Fact]
        public void NarrationHighlightsTheTimedPassagesOfThePageText()
        {
            // A unique temporary folder for the sample book. The finally block resets the host and
            // deletes it even when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), "ndbook-text-" + Guid.NewGuid().ToString("N"));
            try
            {
                SampleBook.Setup(folder);
                UnityHost.LoadScene(SampleBook.StartScene);
                Assert.True(UnityHost.StepUntil(() => Object.FindObjectOfType(typeof(NDBPageText)) != null, 100));
                UnityHost.Step(2);
                SpriteText text = ((NDBPageText)Object.FindObjectOfType(typeof(NDBPageText))).GetComponent<SpriteText>();
                string plain = "Once upon a time there was a little book that turned its own pages.";
                Assert.Equal(plain, text.Text);
                // Blue is set before narration so the test can check that it is restored when
                // narration stops.
                text.Color = Color.blue;
                Bounds shown = text.GetComponent<Renderer>().bounds;
                // Five units in from the text's right edge, at its vertical centre, so the tap
                // lands on the text.
                Vector3 on_text = new Vector3(shown.max.x - 5f, shown.center.y, shown.center.z);   // the text's right end

                TapOn(on_text);
                // The first tap starts narration. The first passage turns red and the rest keeps
                // the text's own blue as an inline tag, while the base colour becomes white.
                Assert.Equal("[#FF0000FF]Once upon a time [#0000FFFF]there was a little book that turned its own pages.", text.Text);
                Assert.Equal(Color.white, text.Color);
                UnityHost.Step(55);
                // 55 frames later the second passage is the red one, and both neighbours are back
                // in blue.
                Assert.Equal("[#0000FFFF]Once upon a time [#FF0000FF]there was a little book [#0000FFFF]that turned its own pages.", text.Text);

                TapOn(on_text);
                // A second tap stops narration and restores both the plain text and the blue
                // colour.
                Assert.Equal(plain, text.Text);
                Assert.Equal(Color.blue, text.Color);
            }
            finally
            {
                UnityHost.Reset();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DemoButtonsHighlightOnTheClockAndOnTheAudio()
        {
            GameObject text = new GameObject("Text", typeof(SpriteText));
            Demo_TextHighlight demo = new GameObject("Demo", typeof(Demo_TextHighlight), typeof(AudioSource)).GetComponent<Demo_TextHighlight>();
            // Two named texts, each with two passages timed at 0 and 0.5 seconds.
            demo.DemoText = new TextAsset("%%text name=DemoText01\n<0>One <0.5>two\n%%text name=DemoText02\n<0>Three <0.5>four");
            demo.Text = text;
            demo.audio.playOnAwake = false;
            demo.audio.clip = UnityHost.NewAudioClip("demo", 1f);
            UnityHost.Step();

            // Tap y counts from the bottom edge, so 768 - 15 and 768 - 45 aim at two points near
            // the top, 30 pixels apart.
            Program.Tap(80f, 768f - 15f);
            Assert.Equal("[#FF0000FF]One [#FFFFFFFF]two", text.GetComponent<SpriteText>().Text);
            UnityHost.Step(25);
            // 25 frames later the highlight has moved to the second passage.
            Assert.Equal("[#FFFFFFFF]One [#FF0000FF]two", text.GetComponent<SpriteText>().Text);

            Program.Tap(80f, 768f - 45f);
            // The second button highlights in green, against white.
            Assert.Equal("[#00FF00FF]Three [#FFFFFFFF]four", text.GetComponent<SpriteText>().Text);
            UnityHost.Step(55);
            // After the last passage, no passage is highlighted.
            Assert.Equal("[#FFFFFFFF]Three four", text.GetComponent<SpriteText>().Text);
        }

        [Fact]
        public void TimingTagsSplitPassagesThatHighlightInTurn()
        {
            List<TimedTextHighlightData> data;
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Under de-DE a comma is the decimal separator. The parser must still read '<0.5>'
                // as 0.5.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");   // a comma decimal separator
                // Text before the first tag ('Title') is dropped. The tag 't=1;c=0 1 0' gives time
                // 1 and a green colour for 'two'.
                data = TimedTextHighlightingParser.Parse("Title<0.5>One <t=1;c=0 1 0>two");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(new[] { "One ", "two" }, data.Select(d => d.Text.Text));
            Assert.Equal(new[] { 0.5f, 1f }, data.Select(d => d.Time));
            // Two passages with the same time throw.
            Assert.ThrowsAny<Exception>(() => TimedTextHighlightingParser.Parse("<1>a<1>b"));

            GameObject go = new GameObject("text", typeof(SpriteText));
            Clock clock = new Clock { T = 0.6f };
            // Normal colour white, highlight red, time taken from the hand-set clock.
            IEnumerator run = TimedTextHighlightProcessor.StartProcesing(go, Color.white, Color.red, clock, data);
            List<string> shown = new List<string>();
            // Each pass advances the processor once, records its result with the text, then moves
            // the clock to 1.2, then -1, then 0.
            foreach (float next in new[] { 1.2f, -1f, 0f, 0f })
            {
                shown.Add(run.MoveNext() + " " + go.GetComponent<SpriteText>().Text);
                clock.T = next;
            }
            // The sequence runs: plain white text, then 'One' in red, then 'two' in its own green
            // (which overrides the red highlight), then finished with all white.
            Assert.Equal(new[] { "True [#FFFFFFFF]One two", "True [#FF0000FF]One [#FFFFFFFF]two", "True [#FFFFFFFF]One [#00FF00FF]two", "False [#FFFFFFFF]One two" }, shown);
            run = TimedTextHighlightProcessor.StartProcesing(go, Color.white, Color.red, new Clock { T = -1f }, data);
            Assert.True(run.MoveNext());    // at 0, before the first passage
            Assert.False(run.MoveNext());   // finished without a passage highlighted

            NDBPageText page_text = new GameObject("page text", typeof(NDBPageText)).GetComponent<NDBPageText>();
            // With timing on, SetText still shows the raw tag text '<0>a' in the SpriteText.
            page_text.SetText(new TextSource_FromTagText("%%text name=PageText;timing=yes\n<0>a"));
            Assert.Equal("<0>a", page_text.GetComponent<SpriteText>().Text);
        }

        // ------------------------------------------------------------------ initializers

        [Fact]
        public void InitializersStartComponentsOnPageStartAndResetThemOnStop()
        {
            // Mover starts at (1, 0, 0) with an animation, a sprite animation and a motion, all
            // started by page initializers.
            NDBObjectInstanceDesc mover = Child("Mover", new Vector3(1f, 0f, 0f), typeof(Animation), typeof(PackedSprite), typeof(NDBSimpleMotion));
            AddClip(mover.prefab, "idle");
            Animation anim = mover.prefab.GetComponent<Animation>();
            // 'idle' is the default clip that the page start is expected to play.
            anim.clip = anim.GetClip("idle");
            mover.prefab.GetComponent<PackedSprite>().animations = new[] { "spin" };
            NDBSimpleMotion motion = mover.prefab.GetComponent<NDBSimpleMotion>();
            motion.TargetLocalPosition = new Vector3(4f, 0f, 0f);
            // Linear curve toward local target (4, 0, 0). The position (3, 0, 0) asserted below
            // lies between start x 1 and target x 4.
            motion.MotionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            mover.actions.Add(Say("OnCreated", "created"));
            NDBObject page = Play(PagePrefab(mover));
            GameObject m = Instance(page, 0);
            anim = m.GetComponent<Animation>();
            PackedSprite sprite = m.GetComponent<PackedSprite>();
            motion = m.GetComponent<NDBSimpleMotion>();
            // On the instance, the auto-start flags of all three components are off. Starting them
            // is left to page start.
            Assert.False(anim.playAutomatically || sprite.playAnimOnStart || motion.PlayOnStart);

            UnityHost.Step(26);
            Assert.Equal("idle", anim.playingClip);
            Assert.Equal(0, sprite.playingAnim);
            Near(new Vector3(3f, 0f, 0f), m.transform.position);

            NDBPage ndb_page = page.GetComponent<NDBPage>();
            // Stopping the page stops the animation and the motion, resets the sprite to -1 and
            // moves the object back to its start.
            GameUtils.SendPageUnityMessage(ndb_page, "OnPageStoped");
            Assert.False(anim.isPlaying || motion.IsProcessed);
            Assert.Equal(-1, sprite.playingAnim);
            Near(new Vector3(1f, 0f, 0f), m.transform.position);

            // Starting the page again restarts both the animation and the motion.
            GameUtils.SendPageUnityMessage(ndb_page, "OnPageStarted");
            UnityHost.Step(25);
            Assert.True(anim.isPlaying && motion.IsProcessed);
            UnityHost.Step(30);
            Assert.False(motion.IsProcessed);
            // StayInFinalPosition is not set here, so the finished motion returns to its start of
            // (1, 0, 0).
            Near(new Vector3(1f, 0f, 0f), m.transform.position);
            // OnCreated runs only once, however many times the page restarts.
            Assert.Single(Messages, "[Mover(Clone)]:'created'");
        }

        [Fact]
        public void MotionStaysLoopsPlaysOnceOrStartsAtRandom()
        {
            // Every motion shares target (4, 0, 0) and a linear curve. The setup runs before
            // StartMotion so its options apply from the first frame.
            NDBSimpleMotion Motion(Action<NDBSimpleMotion> p_setup)
            {
                NDBSimpleMotion motion = new GameObject("m").AddComponent<NDBSimpleMotion>();
                motion.PlayOnStart = false;
                motion.TargetLocalPosition = new Vector3(4f, 0f, 0f);
                motion.MotionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                p_setup(motion);
                motion.StartMotion();
                return motion;
            }
            NDBSimpleMotion stay = Motion(m => m.StayInFinalPosition = true), once = Motion(m => m.PlayOnce = true);
            NDBSimpleMotion loop = Motion(m => m.MotionCurve.postWrapMode = WrapMode.Loop);
            // A random range from 0.5 to 0.5 fixes the start at half the path: 0.5 × 4 gives x =
            // 2.
            NDBSimpleMotion random = Motion(m => { m.RandomStartPosition = true; m.RandomRange = new Vector2(0.5f, 0.5f); });
            Near(new Vector3(2f, 0f, 0f), random.transform.position);

            UnityHost.Step(60);
            // StayInFinalPosition keeps the motion at the target, x = 4, after it ends.
            Near(new Vector3(4f, 0f, 0f), stay.transform.position);
            Assert.True(loop.IsProcessed);
            // A PlayOnce motion that has run refuses StartMotion until Reset.
            once.StartMotion();
            Assert.False(once.IsProcessed);
            once.Reset();
            once.StartMotion();
            Assert.True(once.IsProcessed);
        }
    }
}

// The player runs from its start as the example joins it: the sample book, the start scene,
// the player scene and the shell, driven by frames and the user's input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UIES;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace NDBook.Tests
{
    /// <summary>Records the string messages sent to a page's objects.</summary>
    public class MessageRecorder : MonoBehaviour
    {
        /// <summary>
        /// Filled by CatchMessage, so a test can read the string messages the page receives, such
        /// as the NDDICTOR ones.
        /// </summary>
        public List<string> Messages = new List<string>();
        void CatchMessage(string p_message) { Messages.Add(p_message); }
    }

    /// <summary>
    /// Each instance uses its own temporary book folder. Dispose deletes it after the base cleanup.
    /// </summary>
    public class PlayerTests : EngineTest
    {
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "ndbook-test-" + Guid.NewGuid().ToString("N"));

        public override void Dispose()
        {
            base.Dispose();
            if (Directory.Exists(m_folder)) Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// The first page in the scene, or null before one exists.
        /// </summary>
        static NDBPage Page { get { return (NDBPage)Object.FindObjectOfType(typeof(NDBPage)); } }

        static T Find<T>() where T : Object { return (T)Object.FindObjectOfType(typeof(T)); }

        /// <summary>
        /// Taps the screen point under the object's position.
        /// </summary>
        static void TapOn(GameObject p_object)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(p_object.transform.position);
            Program.Tap(p.x, p.y);
        }

        static GameObject Child(GameObject p_root, string p_name)
        {
            // Searches inactive objects too. First throws when no object has that name.
            return p_root.GetComponentsInChildren<Transform>(true).First(t => t.name == p_name).gameObject;
        }

        /// <summary>
        /// Sets up the sample book and loads its start scene. It waits up to 100 frames for a page
        /// with an instance, then two frames so the page has started.
        /// </summary>
        void StartBook()
        {
            SampleBook.Setup(m_folder);
            UnityHost.LoadScene(SampleBook.StartScene);
            Assert.True(UnityHost.StepUntil(() => Page != null && Page.PageInstance != null, 100));
            UnityHost.Step(2);
        }

        static bool Turned(int p_page)
        {
            // A turn is over when the page number matches and no PageRoller is left. It gives up
            // after 300 frames.
            return UnityHost.StepUntil(() => PUBLIC.CurrentPageNo == p_page && !Find<PageRoller>(), 300);
        }

        [Fact]
        public void StartLoadsBundlesIntoPlayerScene()
        {
            SampleBook.Setup(m_folder);
            UnityHost.LoadScene(SampleBook.StartScene);
            UnityHost.Step();
            // On the first frame the start scene draws the load image.
            Assert.Contains(GuiLog.Drawn, d => d.Kind == "DrawTexture" && d.Image == Find<NDBookMain>().LoadImage);

            // Within 50 frames the player scene is loaded, and startup parameters carry the page
            // list, the bundle URL with a trailing '/', the screen height and the index prefab.
            Assert.True(UnityHost.StepUntil(() => Application.loadedLevelName == SampleBook.PlayerScene, 50));
            NDBookStarupParameters parameters = NDBookStarupParameters.Instance;
            Assert.Equal(SampleBook.Pages, parameters.Pages);
            Assert.Equal("file://" + SampleBook.StreamingAssets + "/", parameters.BundlePath);
            Assert.Equal(768, parameters.Parameters.ScreenHeight);
            Assert.Equal("Book-Index", parameters.BookIndexPrefab.name);
        }

        [Fact]
        public void MissingBundleIsLoggedAndPlayerStays()
        {
            SampleBook.Setup(m_folder);
            // Without the description bundle, the failure is logged and the start scene stays
            // loaded.
            File.Delete(SampleBook.StreamingAssets + "/Book-Description.bundle");
            UnityHost.LoadScene(SampleBook.StartScene);
            UnityHost.Step(20);
            Assert.True(Logged("Couldn't open file " + SampleBook.StreamingAssets + "/Book-Description.bundle"));
            Assert.Equal(SampleBook.StartScene, Application.loadedLevelName);
        }

        [Fact]
        public void PlayerStartShowsFirstPage()
        {
            StartBook();
            Camera cam = Camera.main;
            Assert.True(cam.orthographic);
            // An orthographic size of 384 is half the vertical view, which gives 768 units of
            // height.
            Assert.Equal(384f, cam.orthographicSize);
            Assert.Equal(new Color(0.9f, 0.85f, 0.7f, 1f), cam.backgroundColor);
            Assert.Equal(1024, Find<NDBManager>().TargetScreenWidth);

            // Page numbers start at 0, so page 0 is the 'Page-1' prefab.
            Assert.Equal(0, PUBLIC.CurrentPageNo);
            Assert.Equal(3, PUBLIC.TotalPagesCount);
            Assert.Equal("Page-1(Clone)", Page.name);
            Assert.Equal(LayerMask.NameToLayer("Default"), Page.PageRoot.layer);
            Assert.Equal("Once upon a time there was a little book that turned its own pages.", Find<SpriteText>().Text);
            AudioSource ambient = Find<NDBSoundSystem>().GetComponents<AudioSource>().Single(s => s.isPlaying);
            Assert.Equal("Page-1-Ambient", ambient.clip.name);
            Assert.True(ambient.loop);

            DefaultPageController controller = Find<DefaultPageController>();
            // On the first page the previous button is hidden while the next button shows.
            Assert.False(controller.PrevButton.GetComponent<Renderer>().enabled);
            Assert.True(controller.NextButton.GetComponent<Renderer>().enabled);
        }

        [Fact]
        public void PageButtonsAndCallsTurnPages()
        {
            StartBook();
            NDBPage first = Page;
            TapOn(Find<DefaultPageController>().NextButton.gameObject);
            UnityHost.Step(10);
            PageRoller roller = Find<PageRoller>();
            Assert.NotNull(roller);
            // While turning, the page is drawn through a 1024-wide render texture.
            Texture turning = Child(roller.gameObject, "page1").GetComponent<Renderer>().material.mainTexture;
            Assert.IsType<RenderTexture>(turning);
            Assert.Equal(1024, turning.width);
            PUBLIC.SwitchToPage(2);             // asked while the turn animates: dropped

            Assert.True(Turned(1));
            UnityHost.Step(20);
            Assert.Equal(1, PUBLIC.CurrentPageNo);
            // The page turned away from is destroyed, and Unity's equality then reports it as
            // null.
            Assert.True(first == null);
            Assert.Equal("Page-2(Clone)", Page.name);
            Assert.True(Find<DefaultPageController>().PrevButton.GetComponent<Renderer>().enabled);

            int loads = 0;
            // Counts loads of the first page's bundle.
            UnityHost.RegisterBundle(SampleBook.StreamingAssets + "/Page-1", () => { loads++; return SampleBook.Page(0); });
            PUBLIC.SwitchToPreviousPage();
            PUBLIC.SwitchToPreviousPage();      // asked again while the page loads: dropped
            Assert.True(Turned(0));
            // Two requests produced only one load.
            Assert.Equal(1, loads);
            PUBLIC.SwitchToPage(2);
            Assert.True(Turned(2));
            // On the last page the next button is hidden, and asking for the next page starts no
            // turn.
            Assert.False(Find<DefaultPageController>().NextButton.GetComponent<Renderer>().enabled);
            PUBLIC.SwitchToNextPage();
            UnityHost.Step(10);
            Assert.Null(Find<PageRoller>());
            Assert.Equal(2, PUBLIC.CurrentPageNo);
        }

        [Fact]
        public void RenderingToATextureGivesEachObjectItsLayerBack()
        {
            StartBook();
            GameObject root = new GameObject("root"), hidden = new GameObject("hidden");
            hidden.transform.parent = root.transform;
            // The child is already on the invisible layer before rendering.
            hidden.layer = NDBRTTService.Layer_Invisible;
            NDBRTTService rtt = MonoBehaviourSingleton<NDBRTTService>.I;
            rtt.RenderObjectToTexture(root, rtt.PrepareOffscreenTexture(null));
            // After rendering, the root is back on the visible layer and the child keeps its
            // invisible layer.
            Assert.Equal(NDBRTTService.Layer_Visible, root.layer);
            Assert.Equal(NDBRTTService.Layer_Invisible, hidden.layer);
        }

        [Fact]
        public void PagesComeBackWithTheirOwnStatesAndStartAfterATurn()
        {
            SampleBook.Setup(m_folder);
            // Lamp has two states, with LampOff as the default. Clock has two states and no
            // default. Shadow is hidden and on the invisible layer. Kite moves 100 units along a
            // linear curve.
            NDBObjectInstanceDesc lamp = Child("Lamp", Vector3.zero), off = State("LampOff"), clock = Child("Clock", Vector3.zero);
            NDBObjectInstanceDesc shadow = Child("Shadow", Vector3.zero), kite = Child("Kite", Vector3.zero, typeof(NDBSimpleMotion));
            lamp.prefab.GetComponent<NDBObject>().Children = new List<NDBObjectInstanceDesc> { off, State("LampOn") };
            lamp.prefab.GetComponent<NDBObject>().DefaultState = new NDBRuntimeId { Id = off.RuntimeId };
            clock.prefab.GetComponent<NDBObject>().Children = new List<NDBObjectInstanceDesc> { State("Tick"), State("Tock") };
            shadow.isVisible = false;
            shadow.prefab.layer = NDBRTTService.Layer_Invisible;
            kite.prefab.GetComponent<NDBSimpleMotion>().TargetLocalPosition = new Vector3(100f, 0f, 0f);
            kite.prefab.GetComponent<NDBSimpleMotion>().MotionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            UnityHost.RegisterBundle(SampleBook.StreamingAssets + "/Page-2", () =>
            {
                Object[] assets = SampleBook.Page(1);
                ((GameObject)assets[0]).GetComponent<NDBObject>().Children = new List<NDBObjectInstanceDesc> { lamp, clock, shadow, kite };
                return assets;
            });
            UnityHost.LoadScene(SampleBook.StartScene);
            Assert.True(UnityHost.StepUntil(() => Page != null && Page.PageInstance != null, 100));
            PUBLIC.SwitchToNextPage();
            Assert.True(Turned(1));
            GameObject root = Page.PageRoot;
            string Shown() => string.Join(" ", new[] { "LampOff", "LampOn", "Shadow", "Tick", "Tock" }
                .Where(n => Child(root, n + "(Clone)").activeInHierarchy));
            // Only the lamp's default state shows. The clock, which has no default, shows neither
            // state.
            Assert.Equal("LampOff", Shown());
            Assert.Equal(NDBRTTService.Layer_Invisible, Child(root, "Shadow(Clone)").layer);
            Assert.Equal(NDBRTTService.Layer_Visible, Child(root, "Kite(Clone)").layer);
            Transform kiteShown = Child(root, "Kite(Clone)").transform;
            float start = kiteShown.position.x;
            UnityHost.Step(10);
            // Ten frames after the turn the kite has moved 15 to 25 units, so its motion started
            // with the page.
            Assert.InRange(kiteShown.position.x - start, 15f, 25f);

            UnityHost.PressKey(KeyCode.Menu);
            Assert.True(UnityHost.StepUntil(() => Events.Self.SendR<bool>("NDBook.Game.IndexIsActive"), 100));
            // While the index is open, the page's root is inactive.
            Assert.False(root.activeInHierarchy);
            TapOn(Find<DefaultBookIndex>().ButtonBackToBook);
            Assert.True(UnityHost.StepUntil(() => Find<DefaultBookIndex>() == null, 100));
            // Back from the index, the states are the same as before.
            Assert.Equal("LampOff", Shown());
        }

        [Fact]
        public void SwipeTurnsOnlyFromTheEdgeBandWhenEnabled()
        {
            StartBook();
            // A swipe from x 600 is outside the edge band, so no turn starts.
            Program.Swipe(600, 400, 100, 400);
            UnityHost.Step(10);
            Assert.Null(Find<PageRoller>());

            PUBLIC.PageSwitchBySideIsEnabled = false;
            Assert.False(PUBLIC.PageSwitchBySideIsEnabled);
            // With side switching disabled, even an edge swipe starts no turn.
            Program.Swipe(950, 400, 100, 400);
            UnityHost.Step(10);
            Assert.Null(Find<PageRoller>());

            PUBLIC.PageSwitchBySideIsEnabled = true;
            Program.Swipe(950, 400, 100, 400);
            Assert.True(Turned(1));
        }

        [Fact]
        public void MouseDragReportsTheMoveOfTheLastFrame()
        {
            new GameObject("Touch", typeof(TouchDevice));
            foreach (float x in new[] { 900f, 850f, 800f })
            {
                UnityHost.SetMouse(x, 400f, true);
                UnityHost.Step();
            }
            // Over three frames the mouse moves from 900 to 850 to 800. The delta is the last
            // frame's -50, not the total of -100.
            Assert.True(TouchDevice.Touches[0].DeltaPosition == new Vector2(-50f, 0f), TouchDevice.Touches[0].DeltaPosition.ToString());
        }

        [Fact]
        public void SwipeReleasedBeforeHalfwayFallsBack()
        {
            StartBook();
            NDBPage first = Page;
            // A swipe from 950 released at 800 falls back: the same page stays, with its root
            // active.
            Program.Swipe(950, 400, 800, 400);
            Assert.True(UnityHost.StepUntil(() => !Find<PageRoller>(), 300));
            UnityHost.Step(2);
            Assert.Equal(0, PUBLIC.CurrentPageNo);
            Assert.True(first == Page);
            Assert.True(first.PageRoot.activeSelf);
        }

        [Fact]
        public void IndexShowsPansPicksAndQuits()
        {
            StartBook();
            NDBPage first = Page;
            UnityHost.PressKey(KeyCode.Menu);
            Assert.True(UnityHost.StepUntil(() => Events.Self.SendR<bool>("NDBook.Game.IndexIsActive"), 100));
            DefaultBookIndex index = Find<DefaultBookIndex>();
            // Opening the index deactivates the page's root.
            Assert.False(first.PageRoot.activeSelf);

            TapOn(index.ButtonNext);
            UnityHost.Step(40);
            // One tap on the next button pans the page blocks to x -300.
            Assert.Equal(-300f, index.PageBlocks.transform.localPosition.x, 3);

            TapOn(Child(index.gameObject, "Element-3"));
            Assert.True(UnityHost.StepUntil(() => Find<DefaultBookIndex>() == null, 100));
            // Element-3 opens page index 2, that is 'Page-3'.
            Assert.Equal(2, PUBLIC.CurrentPageNo);
            Assert.Equal("Page-3(Clone)", Page.name);
            Assert.True(Page.PageRoot.activeSelf);

            UnityHost.PressKey(KeyCode.Escape);
            UnityHost.Step();
            // In the player, Escape requests quit.
            Assert.True(UnityHost.QuitRequested);
        }

        [Fact]
        public void MissingPageBundleIsLoggedAndPlayerGoesOn()
        {
            StartBook();
            File.Delete(SampleBook.StreamingAssets + "/Page-2");
            PUBLIC.SwitchToNextPage();
            UnityHost.Step(20);
            // The log names the zero-based page index and the bundle URL. The player stays on page
            // 0.
            Assert.True(Logged("Fail to load page [1] bundle by URL 'file://" + SampleBook.StreamingAssets + "/Page-2'"));
            Assert.Equal(0, PUBLIC.CurrentPageNo);
            Assert.Equal("Page-1(Clone)", Page.name);
        }

        [Fact]
        public void NarrationPlaysStopsAndFinishes()
        {
            StartBook();
            // Listens for the page's string messages, which include the narration's NDDICTOR
            // notices.
            MessageRecorder recorder = Page.gameObject.AddComponent<MessageRecorder>();
            List<string> events = new List<string>();
            Events.Self.Subscribe<AudioSource>("NDBook.Sound.DictorAudioStarted", s => events.Add("started " + s.clip.name));
            Events.Self.Subscribe("NDBook.Sound.DictorAudioStoped", () => events.Add("stopped"));

            Events.Self.Send("NDBook.Game.AnnouncerEnabled");
            Assert.True(PUBLIC.DictorIsPlayed);
            Events.Self.Send("NDBook.Game.AnnouncerDisabled");
            // Disabling right after enabling stops the narration at once.
            Assert.False(PUBLIC.DictorIsPlayed);

            Events.Self.Send("NDBook.Game.AnnouncerEnabled");
            UnityHost.Step(190);
            // After 190 frames the narration is still playing, and 20 frames later it has ended.
            Assert.True(PUBLIC.DictorIsPlayed);
            UnityHost.Step(20);
            Assert.False(PUBLIC.DictorIsPlayed);
            Assert.Equal(new[] { "started Page-1-Narration", "stopped", "started Page-1-Narration", "stopped" }, events);
            // A stop sends STOPED, while a run to the end sends FINISHED. Both raise the same
            // 'stopped' event.
            Assert.Equal(new[] { "NDDICTOR-STARTED", "NDDICTOR-STOPED", "NDDICTOR-STARTED", "NDDICTOR-FINISHED" },
                recorder.Messages.Where(m => m.StartsWith("NDDICTOR")));

            // A one-second clip repeated twice counts as a single narration, with one start and
            // one stop.
            Events.Self.Send("NDBook.Sound.Play", new PlaySoundDesc { Channel = SoundChannelType.Announcer, Clip = UnityHost.NewAudioClip("twice", 1f), Repeats = 2 });
            UnityHost.Step(90);
            Assert.True(PUBLIC.DictorIsPlayed);
            UnityHost.Step(20);
            Assert.False(PUBLIC.DictorIsPlayed);
            Assert.Equal(new[] { "started twice", "stopped" }, events.Skip(4));
            Assert.Equal("NDDICTOR-FINISHED", recorder.Messages.Last());

            // A narration that replaces a repeated one on its source plays once.
            Events.Self.Send("NDBook.Sound.Play", new PlaySoundDesc { Channel = SoundChannelType.Announcer, Clip = UnityHost.NewAudioClip("twice", 1f), Repeats = 2 });
            UnityHost.Step(10);
            Events.Self.Send("NDBook.Sound.Play", new PlaySoundDesc { Channel = SoundChannelType.Announcer, Clip = UnityHost.NewAudioClip("once", 1f) });
            UnityHost.Step(55);
            Assert.False(PUBLIC.DictorIsPlayed);
            Assert.Equal(new[] { "started twice", "stopped", "started once", "stopped" }, events.Skip(6));

            // A repeated narration that replaces a single one on its source plays all its repeats.
            Events.Self.Send("NDBook.Sound.Play", new PlaySoundDesc { Channel = SoundChannelType.Announcer, Clip = UnityHost.NewAudioClip("single", 1f) });
            UnityHost.Step(10);
            Events.Self.Send("NDBook.Sound.Play", new PlaySoundDesc { Channel = SoundChannelType.Announcer, Clip = UnityHost.NewAudioClip("repeated", 1f), Repeats = 2 });
            UnityHost.Step(60);
            Assert.True(PUBLIC.DictorIsPlayed);
            UnityHost.Step(50);
            Assert.Equal(new[] { "started single", "stopped", "started repeated", "stopped" }, events.Skip(10));
        }

        [Fact]
        public void AmbientCrossFadesAndChannelsKeepTheirRules()
        {
            StartBook();
            AudioSource[] Playing() { return Find<NDBSoundSystem>().GetComponents<AudioSource>().Where(s => s.isPlaying).ToArray(); }
            PUBLIC.SwitchToNextPage();
            Assert.True(Turned(1));
            // Right after the turn both pages' ambients play. Within 110 frames only the new
            // page's ambient remains.
            Assert.Equal(new[] { "Page-1-Ambient", "Page-2-Ambient" }, Playing().Select(s => s.clip.name).OrderBy(n => n));
            UnityHost.Step(110);
            Assert.Equal("Page-2-Ambient", Playing().Single().clip.name);

            AudioClip blip = UnityHost.NewAudioClip("blip", 0.3f);
            // Repeated, zero-volume and single-channel sounds. A second single-channel request
            // does not add a source, so three sources play, the ambient among them.
            Events.Self.Send("NDBook.Sound.Play", new PlaySoundDesc { Channel = SoundChannelType.Default, Clip = blip, Repeats = 3 });
            Events.Self.Send("NDBook.Sound.Play", new PlaySoundDesc { Channel = SoundChannelType.Default, Clip = blip, Volume = 0f });
            Events.Self.Send("NDBook.Sound.Play", new PlaySoundDesc { Channel = SoundChannelType.DefaultSingle, Clip = blip });
            Events.Self.Send("NDBook.Sound.Play", new PlaySoundDesc { Channel = SoundChannelType.DefaultSingle, Clip = blip });
            Assert.Equal(3, Playing().Length);
            UnityHost.Step(40);
            // 40 frames later one blip still plays beside the ambient, and 20 frames after that
            // only the ambient is left.
            Assert.Equal(new[] { "blip", "Page-2-Ambient" }, Playing().Select(s => s.clip.name).OrderBy(n => n));
            UnityHost.Step(20);
            Assert.Equal("Page-2-Ambient", Playing().Single().clip.name);
        }

        [Fact]
        public void AmbientTrackStartedDuringAFadeIsNotFadedOut()
        {
            new GameObject("Sound", typeof(NDBSoundSystem));
            AudioSource[] Playing() { return Find<NDBSoundSystem>().GetComponents<AudioSource>().Where(s => s.isPlaying).ToArray(); }
            void Ambient(string p_name, float p_length, int p_repeats, int p_frames)
            {
                // A null name sends a null clip, which stops the ambient.
                AudioClip clip = p_name == null ? null : UnityHost.NewAudioClip(p_name, p_length);
                Events.Self.Send("NDBook.Sound.Play", new PlaySoundDesc { Channel = SoundChannelType.Ambient, Clip = clip, Repeats = p_repeats });
                UnityHost.Step(p_frames);
            }

            Ambient("a", 10f, 1, 5);
            Ambient("b", 10f, 1, 5);
            Ambient("c", 10f, 1, 150);      // on a's source while a fades out
            Assert.Equal("c", Playing().Single().clip.name);
            Ambient(null, 0f, 1, 5);
            Ambient("d", 10f, 1, 5);
            Ambient("e", 10f, 1, 150);      // on c's source while c fades out after the stop
            Assert.Equal("e", Playing().Single().clip.name);
            Ambient("f", 1f, 5, 5);
            Ambient("g", 10f, 1, 150);      // f's loops end with its cross-fade
            Assert.Equal("g", Playing().Single().clip.name);
        }

        [Fact]
        public void ShellShowsCoverAndStartsTheBook()
        {
            SampleBook.Setup(m_folder);
            UnityHost.LoadScene(SampleBook.ShellScene);
            // The shell is ready once a button has been drawn. That button is the 300 by 200
            // cover.
            Assert.True(UnityHost.StepUntil(() => GuiLog.Drawn.Exists(d => d.Kind == "Button"), 20));
            GuiDraw cover = GuiLog.Drawn.Find(d => d.Kind == "Button");
            Assert.Equal(new Vector2(300, 200), new Vector2(cover.Image.width, cover.Image.height));
            Assert.Contains(GuiLog.Drawn, d => d.Kind == "Label" && d.Text == "The Little Book");

            // GUI rectangles count y from the top and the mouse counts y from the bottom, so the
            // cover's centre is flipped.
            UnityHost.SetMouse(cover.ScreenRect.center.x, Screen.height - cover.ScreenRect.center.y, true);
            UnityHost.Step();
            UnityHost.SetMouse(0, 0, false);
            Assert.True(UnityHost.StepUntil(() => Page != null && Page.PageInstance != null, 100));
            Assert.Equal(SampleBook.PlayerScene, Application.loadedLevelName);
            Assert.Equal(3, PUBLIC.TotalPagesCount);
        }

        [Fact]
        public void BundleManagerCachesJoinsAndReportsBatches()
        {
            SampleBook.Setup(m_folder);
            UnityHost.LoadScene(SampleBook.ShellScene);
            AssetBundleManager manager = Find<AssetBundleManager>();
            List<AssetBundle> got = new List<AssetBundle>();
            int batches = 0;
            AssetBundleLoader[] Loaders(params string[] p_paths) { return p_paths.Select(p => new AssetBundleLoader(p, got.Add)).ToArray(); }

            manager.RunLoader(Loaders("sample-osx.bundle")[0]);
            // Four requests for the same file, with its name in differing letter case, share a
            // single active download.
            manager.RunLoaders(Loaders("sample-osx.bundle", "SAMPLE-osx.bundle"), () => batches++);
            manager.RunLoaders(Loaders("sample-osx.bundle"), () => batches++);
            manager.RunLoader(Loaders("Sample-osx.bundle")[0]);
            Assert.Single(Find<WWWManager>().GetActiveWWW());
            Assert.Empty(got);
            UnityHost.Step(3);
            // Nothing arrives before the frames. Then all five loaders receive the same bundle,
            // and both batches report once.
            Assert.Equal(5, got.Count);
            Assert.Single(got.Distinct());
            Assert.Equal(2, batches);

            // A bundle already loaded is handed over at once, as the same object. A null batch
            // callback is allowed and counts nothing.
            manager.RunLoaders(Loaders("sample-osx.bundle"), null);
            Assert.Equal(6, got.Count);
            Assert.Same(got[0], got[5]);
            UnityHost.Step(3);
            Assert.Equal(2, batches);

            // A missing bundle goes to the error handlers of its loader and the one joined to it; the batch ends.
            List<string> errors = new List<string>();
            AssetBundleLoader[] missing = Loaders("none.bundle", "NONE.bundle");
            foreach (AssetBundleLoader l in missing) l.OnWWWError += errors.Add;
            manager.RunLoaders(missing, () => batches++);
            UnityHost.Step(3);
            // Both loaders' error handlers receive the failure, and the batch still reports its
            // end once.
            Assert.Equal(2, errors.Count);
            Assert.StartsWith("Couldn't open file", errors[0]);
            Assert.Equal(3, batches);
        }
    }
}

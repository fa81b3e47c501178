// Camera sizing, plane elements and the rest, each run in a scene or by its caller.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace NDBook.Tests
{
    public class CameraSizingTests : EngineTest
    {
        [Fact]
        public void CameraSizeFitsTheManagersTargetToTheScreen()
        {
            // Assigned inside the scene builder so the test can check the camera after the scene
            // loads.
            Camera cam = null;
            UnityHost.RegisterScene("book", () =>
            {
                cam = new GameObject("camera", typeof(Camera), typeof(CameraSize)).GetComponent<Camera>();
                NDBManager manager = new GameObject("manager", typeof(NDBManager)).GetComponent<NDBManager>();
                manager.TargetScreenWidth = 800;
                manager.TargetScreenHeight = 600;
            });
            UnityHost.LoadScene("book");
            Assert.True(cam.orthographic);
            Assert.Equal(300f, cam.orthographicSize);        // same aspect: half the target height
            // At 1280 by 600, the expected size is 800 / (1280 / 600) / 2 = 187.5. That is the
            // manager's target width divided by the screen aspect, then halved.
            UnityHost.SetScreen(1280, 600);
            UnityHost.Step();
            Assert.Equal(187.5f, cam.orthographicSize, 3);      // wider: the target width fits
        }

        [Fact]
        public void CameraSizeWithoutManagerFitsCamera2DsTarget()
        {
            Camera cam = new GameObject("camera", typeof(Camera), typeof(CameraSize)).GetComponent<Camera>();
            // With no NDBManager in the scene, the test expects 384 and a logged warning.
            Assert.Equal(384f, cam.orthographicSize);
            Assert.True(Logged("CameraSize: no manager!"));
        }

        [Fact]
        public void CameraSizeUpdaterScalesItsBaseSizeForWiderScreensOnly()
        {
            GameObject go = new GameObject("camera", typeof(Camera));
            go.camera.orthographicSize = 100f;
            go.AddComponent<CameraSizeUpdater>();
            // Sizes are traced from the base size 100. At the 1.6 aspect it stays 100. At 2560 by
            // 1200 the aspect is 2.1333, and 100 × 1.6 / 2.1333 = 75.
            UnityHost.SetScreen(1920, 1200);                 // the native 1.6
            UnityHost.Step();
            Assert.Equal(100f, go.camera.orthographicSize);
            UnityHost.SetScreen(2560, 1200);
            UnityHost.Step();
            Assert.Equal(75f, go.camera.orthographicSize);
        }
    }

    public class PlaneElementTests : EngineTest
    {
        /// <summary>
        /// Creates a PlaneElement at a position with a given Size. The bounds test also uses it to
        /// build its page.
        /// </summary>
        internal static PlaneElement Plane(string p_name, Vector3 p_position, Vector2 p_size)
        {
            PlaneElement plane = new GameObject(p_name, typeof(PlaneElement)).GetComponent<PlaneElement>();
            plane.transform.position = p_position;
            plane.Size = p_size;
            return plane;
        }

        [Fact]
        public void PlaneElementBuildsItsPlaneAndColliderFromSizeAndTextureAspect()
        {
            PlaneElement plane = Plane("plane", Vector3.zero, Vector2.one);
            // The texture is 200 by 100, an aspect of 2. With FitWidth and Size 1 by 1, the plane
            // becomes 2 by 1: vertex 2 sits at the half-extent (1, 0.5), the collider is 2 by 1
            // with a depth of 0.1, and the renderer bounds are flat.
            plane.Texture0 = new Texture2D(200, 100);
            plane.AutoSize = PlaneElement.AutoSizeMode.FitWidth;
            UnityHost.Step();
            Assert.Equal(new Vector3(1f, 0.5f, 0f), plane.GetComponent<MeshFilter>().sharedMesh.vertices[2]);
            Assert.Equal(new Vector3(2f, 1f, 0.1f), ((BoxCollider)plane.collider).size);
            Assert.Equal(new Vector3(2f, 1f, 0f), plane.renderer.bounds.size);
            plane.AutoSize = PlaneElement.AutoSizeMode.FitHeight;
            // With FitHeight, the width 3 is kept and the height becomes 3 / 2 = 1.5 from the
            // texture aspect. The 5 is not used.
            plane.Size = new Vector2(3f, 5f);
            UnityHost.Step();
            Assert.Equal(new Vector3(3f, 1.5f, 0.1f), ((BoxCollider)plane.collider).size);
        }

        [Theory]
        [InlineData(false, false, false, false, "PlaneElement/Colored")]
        [InlineData(true, false, false, false, "PlaneElement/SingleTexture")]
        [InlineData(false, true, true, false, "PlaneElement/SingleTexture_AlphaBlend")]
        [InlineData(true, true, false, true, "PlaneElement/MultiTextureBlend")]
        [InlineData(true, true, false, false, "PlaneElement/MultiTexture")]
        public void PlaneElementPicksItsMaterialByTexturesAndBlending(bool p_tex0, bool p_tex1, bool p_alpha, bool p_multi_blend, string p_shader)
        {
            PlaneElement plane = Plane("plane", Vector3.zero, Vector2.one);
            Texture2D tex0 = new Texture2D(2, 2), tex1 = new Texture2D(4, 4);
            plane.Texture0 = p_tex0 ? tex0 : null;
            plane.Texture1 = p_tex1 ? tex1 : null;
            plane.AlphaBlending = p_alpha;
            plane.MultiTexturedBlending = p_multi_blend;
            plane.Color0 = Color.red;
            UnityHost.Step();
            Material material = plane.renderer.sharedMaterial;
            Assert.Equal(p_shader, material.shader.name);
            Assert.Equal(Color.red, material.color);
            // When only Texture1 is set, it goes into _Tex0. _Tex1 is filled only when both
            // textures are present.
            Assert.Same(p_tex0 ? tex0 : p_tex1 ? tex1 : null, material.GetTexture("_Tex0"));
            Assert.Same(p_tex0 && p_tex1 ? tex1 : null, material.GetTexture("_Tex1"));
        }

        [Fact]
        public void PlaneElementTextLaysOutALetterPlanePerCharacterCentred()
        {
            // Each character's texture is named after the character. "W" is 200 by 100 and every
            // other character is 100 by 100, so W's letter plane gets Size 2 by 1.
            Events.Self.Subscribe<Texture, string>("GetLetterTexture", c => new Texture2D(c == "W" ? 200 : 100, 100) { name = c });
            PlaneElementText text = new GameObject("score").AddComponent<PlaneElementText>();
            text.TextColor = Color.yellow;
            // Before any Text is set, one letter "0" is laid out at the origin.
            UnityHost.Step();
            PlaneElement[] letters = text.GetComponentsInChildren<PlaneElement>();
            Assert.Equal("0", letters.Single().name);
            Assert.Equal(Vector3.zero, letters[0].transform.localPosition);

            text.Text = "W1";
            letters = text.GetComponentsInChildren<PlaneElement>();
            Assert.Equal(new[] { "W=W", "1=1" }, letters.Select(l => l.name + "=" + l.Texture0.name).ToArray());
            Assert.Equal(new[] { -0.75f, 1.25f }, letters.Select(l => l.transform.localPosition.x).ToArray());
            Assert.Equal(new Vector2(2f, 1f), letters[0].Size);
            Assert.Equal(Color.yellow, letters[1].Color0);

            text.Text = "7";
            Assert.Equal("7", text.GetComponentsInChildren<PlaneElement>().Single().name);
            // Two children remain while only one letter plane is found, so one of the children is
            // not an active letter plane.
            Assert.Equal(2, text.transform.childCount);
        }
    }

    public class RestTests : EngineTest
    {
        static string TempDir()
        {
            // A GUID formatted with "N" gives a unique folder name without dashes. Each test
            // deletes the whole folder in its finally block.
            string dir = Path.Combine(Path.GetTempPath(), "ndbook-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Builds the bundle's contents: a description listing "Page-1", and a page whose
        /// PagePrefab is "Page-1-Controls".
        /// </summary>
        static Object[] Book()
        {
            NDBookDescription desc = UnityHost.NewAsset("Book.Description", typeof(NDBookDescription)).GetComponent<NDBookDescription>();
            desc.Pages = new System.Collections.Generic.List<string> { "Page-1" };
            GameObject page = UnityHost.NewAsset("Page-1", typeof(NDBObject), typeof(NDBPage));
            page.GetComponent<NDBPage>().PagePrefab = UnityHost.NewAsset("Page-1-Controls");
            return new Object[] { desc.gameObject, page };
        }

        [Fact]
        public void DemoAssetLoaderLoadsAPageUnloadsAndLoadsItAgain()
        {
            string dir = TempDir();
            try
            {
                UnityHost.SetDataPaths(dir, dir);
                UnityHost.SetPlatform(RuntimePlatform.WindowsPlayer);
                // Registered under StreamingAssets with the "pc" name, which the loader finds for
                // WindowsPlayer.
                UnityHost.RegisterBundle(dir + "/StreamingAssets/book-pc.bundle", Book);
                new GameObject("loader", typeof(DemoAssetLoader));
                UnityHost.Step(6);
                // The page prefab is logged twice within six steps, once for the first load and
                // once for the load after the unload.
                Assert.Equal(2, UnityHost.Log.Count(e => e.Message.StartsWith("PAGE PREFAB IS = Page-1-Controls")));
                Assert.True(Logged("UNLOAD"));

                UnityHost.SetPlatform(RuntimePlatform.IPhonePlayer);   // no book-ios.bundle under Raw
                new GameObject("loader", typeof(DemoAssetLoader));
                UnityHost.Step(3);
                // The expected log text is matched exactly as it stands.
                Assert.True(Logged("Fail to loade asset bundle"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DemoSceneLoaderLoadsThePlatformsBundleThenOffersItsScenes()
        {
            string dir = TempDir();
            try
            {
                UnityHost.SetDataPaths(dir + "/data", dir + "/persistent");
                // Only the OSX entry's file exists, under the persistent path joined with
                // WWWManager's "Bundles" folder. The data path is kept separate so that it cannot
                // be the one that serves the bundle.
                UnityHost.RegisterBundle(dir + "/persistent/Bundles/scenes-osx.bundle", () => new Object[0]);
                UnityHost.RegisterScene("Scene01", () => { });
                UnityHost.RegisterScene("demo", () =>
                {
                    new GameObject("loader", typeof(Demo_SceneLoader)).GetComponent<Demo_SceneLoader>().BundlesToLoad = new[]
                    {
                        new Demo_SceneLoader.BundleDesc { Platform = RuntimePlatform.Android, BundleName = "scenes-android.bundle" },
                        new Demo_SceneLoader.BundleDesc { Platform = RuntimePlatform.OSXPlayer, BundleName = "scenes-osx.bundle" },
                    };
                    new GameObject("bundles", typeof(AssetBundleManager)).GetComponent<AssetBundleManager>().AssetsServer = AssetBundleManager.AssetsServerType.FileSystem;
                    new GameObject("www", typeof(WWWManager)).GetComponent<WWWManager>().LocalFileSystemPath = "Bundles";
                });
                UnityHost.LoadScene("demo");
                UnityHost.Step();
                // The scene button is not drawn until the bundle has loaded. Clicking "Load"
                // starts the load, and the test then steps until the GUI shows "asset bundle
                // loaded".
                Assert.DoesNotContain(GuiLog.Drawn, d => d.Text == "Load Scene01");
                GuiHost.Click("Load");
                GuiHost.StepUntil(() => GuiLog.Drawn.Exists(d => d.Text == "asset bundle loaded"));
                GuiHost.Click("Load Scene01");
                Assert.Equal("Scene01", Application.loadedLevelName);
                // The loader is still found after Scene01 loads, although Scene01 creates nothing,
                // so it lives on past the scene change.
                Assert.NotNull(Object.FindObjectOfType(typeof(Demo_SceneLoader)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SceneLoaderMovesOnKeepingAliveObjectsWhileTheRotatorTurns()
        {
            GameObject kept = null, dropped = null;
            UnityHost.RegisterScene("first", () =>
            {
                new GameObject("loader", typeof(SceneLoader)).GetComponent<SceneLoader>().SceneName = "second";
                kept = new GameObject("kept", typeof(KeepItAlive), typeof(Demo_Rotator));
                // KeepAlive is switched off only on "dropped". After the scene change, the test
                // expects "kept" to survive and "dropped" to compare equal to null, as destroyed
                // Unity objects do.
                dropped = new GameObject("dropped", typeof(KeepItAlive));
                dropped.GetComponent<KeepItAlive>().KeepAlive = false;
            });
            UnityHost.RegisterScene("second", () => { });
            UnityHost.LoadScene("first");
            UnityHost.Step(10);
            Assert.Equal("second", Application.loadedLevelName);
            Assert.True(kept != null && dropped == null);
            // eulerAngles is in degrees, so 0.4 radians is converted before it is compared to
            // three decimal places.
            Assert.Equal(0.4f * Mathf.Rad2Deg, kept.transform.eulerAngles.y, 3);   // two radians a second
        }

        [Fact]
        public void SingletonsManagerCreatesTheWrappedSingletonsAndAndroidPlatformGivesItsDataPaths()
        {
            UnityHost.RegisterScene("start", () =>
            {
                new GameObject("singletons", typeof(SingletonsManager));
                new GameObject("android", typeof(AndroidPlatform)).GetComponent<AndroidPlatform>().BundleId = "com.x.book";
            });
            UnityHost.LoadScene("start");
            Assert.Equal("Singleton of [Events]", Object.FindObjectOfType(typeof(WrappedSingletonComponent)).name);
            // The default data path is "/sdcard/data/" followed by the BundleId.
            // GetDataPath(false) gives the same path without the "/sdcard/" prefix.
            Assert.Equal("/sdcard/data/com.x.book", AndroidPlatform.I.DefaultDataPath);
            Assert.Equal("data/com.x.book", AndroidPlatform.I.GetDataPath(false));
        }

        [Fact]
        public void TimersRunTheirRepeatsOnThePeriodWhileTheHostLives()
        {
            GameObject host = new GameObject("host", typeof(KeepItAlive));
            int twice = 0, ever = 0;
            // Both timers have a 0.09 period. A repeat count of 2 stops after two calls. The -1
            // timer keeps going, reaching 6 calls after 31 steps, and it stops once the host is
            // destroyed.
            Timers.StartTimer(host.GetComponent<KeepItAlive>(), 0.09f, 2, () => twice++);
            Timers.StartTimer(host.GetComponent<KeepItAlive>(), 0.09f, -1, () => ever++);
            UnityHost.Step(4);
            Assert.Equal(0, ever);
            UnityHost.Step(27);
            Assert.Equal(2, twice);
            Assert.Equal(6, ever);
            Object.Destroy(host);
            UnityHost.Step(20);
            Assert.Equal(6, ever);
        }

        [Fact]
        public void ArrayUtilsAddsAndRemovesKeepingTheOrder()
        {
            int[] a = { 1, 2, 3, 4, 5 };
            // Traced: add 6 gives [1,2,3,4,5,6]; RemoveAt(0) gives [2,3,4,5,6]; RemoveAt(4) gives
            // [2,3,4,5]; Remove(3) gives [2,4,5]; removing the absent 9 changes nothing.
            ArrayUtils.Add(ref a, 6);
            ArrayUtils.RemoveAt(ref a, 0);
            ArrayUtils.RemoveAt(ref a, 4);
            ArrayUtils.Remove(ref a, 3);
            ArrayUtils.Remove(ref a, 9);
            Assert.Equal(new[] { 2, 4, 5 }, a);
            // Index 3 is past the end of a three-element array, so RemoveAt throws.
            Assert.ThrowsAny<Exception>(() => ArrayUtils.RemoveAt(ref a, 3));
            int[] none = null;
            // Adding to a null array leaves it null rather than creating a new array.
            ArrayUtils.Add(ref none, 1);
            Assert.Null(none);
        }

        [Fact]
        public void BoundsEvaluatorGivesTheBoundsOfObjectsAndTheirScreenRect()
        {
            GameObject page = new GameObject("page");
            PlaneElementTests.Plane("a", Vector3.zero, new Vector2(2f, 1f)).transform.parent = page.transform;
            PlaneElementTests.Plane("b", new Vector3(3f, 0f, 0f), new Vector2(2f, 1f)).transform.parent = page.transform;
            // Plane "x" carries ExcludeFromBBox, so its x of 9 does not widen the bounds. "a"
            // spans -1 to 1 and "b" spans 2 to 4, which gives min (-1, -0.5) and max (4, 0.5).
            PlaneElementTests.Plane("x", new Vector3(9f, 0f, 0f), Vector2.one).gameObject.AddComponent<ExcludeFromBBox>().transform.parent = page.transform;
            Camera cam = new GameObject("camera", typeof(Camera)).GetComponent<Camera>();
            cam.orthographic = true;
            cam.transform.position = new Vector3(0f, 0f, -10f);
            UnityHost.Step();

            Bounds bounds = BoundsEvaluator.GetBounds(page);
            Assert.Equal(new Vector3(-1f, -0.5f, 0f), bounds.min);
            Assert.Equal(new Vector3(4f, 0.5f, 0f), bounds.max);
            Vector2 min, max;
            // The predicate keeps only "a". Its width of 2 units × 76.8 plus 2 pixels on each side
            // gives 157.6, and its height gives 76.8 + 4 = 80.8. The empty object adds nothing.
            BoundsEvaluator.GetBoundsScreenRect(cam, new[] { new GameObject("empty"), page }, 2f, go => go.name == "a", out min, out max);
            GuiHost.Near(Rect.MinMaxRect(min.x, min.y, max.x, max.y), 433.2f, 343.6f, 157.6f, 80.8f);   // 76.8 pixels a unit, 2 more a side
            BoundsEvaluator.GetBoundsScreenRect(cam, new[] { new GameObject("empty") }, 2f, out min, out max);
            // With only an empty object there are no bounds, and both corners come back as zero.
            Assert.True(min == Vector2.zero && max == Vector2.zero);
            // The union of (0,0,1,1) and (2,2,1,1) spans 0 to 3 on both axes.
            Assert.Equal(new Rect(0, 0, 3, 3), MathUtils.CombineRects(new Rect(0, 0, 1, 1), new Rect(2, 2, 1, 1)));
        }

        [Fact]
        public void DebugDrawersDrawTheirLinesAfterTheCameraRenders()
        {
            GameObject cam = new GameObject("camera", typeof(Camera), typeof(TestPageDrawer), typeof(TouchDeviceDebugDrawer));
            UnityHost.Step();
            Assert.Equal(2, GLLog.Lines);                    // the page guide; no TouchDevice, no markers
            new GameObject("touch", typeof(TouchDevice));
            // The log is cleared before each check so that only the lines drawn in that step are
            // counted.
            GLLog.Clear();
            UnityHost.SetMouse(100f, 200f, true);
            UnityHost.Step();
            Assert.Equal(12, GLLog.Lines);
            // The mouse is at (100, 200), and a corner at (150, 250) puts the marker's half-width
            // at 50.
            Assert.Contains(new Vector3(150f, 250f, 0f), GLLog.Vertices);   // a new touch's marker is 100 wide
            GLLog.Clear();
            UnityHost.Step(5);
            // After five more steps the corner is at (130, 230), so the half-width has shrunk to
            // 30.
            Assert.Contains(new Vector3(130f, 230f, 0f), GLLog.Vertices);   // then back to 60
            // Once drawing is disabled, only the page drawer's two lines remain.
            cam.GetComponent<TouchDeviceDebugDrawer>().DebugDrawEnabled = false;
            GLLog.Clear();
            UnityHost.Step();
            Assert.Equal(2, GLLog.Lines);
        }
    }
}

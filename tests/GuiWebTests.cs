// The GUI and the web: dialogs, windows, items boxes, screen scaling and drawing as scripts call
// them from OnGUI; WWWManager against a small HTTP server on 127.0.0.1 that the test starts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

namespace NDBook.Tests
{
    /// <summary>
    /// OnGUI calls the static Draw, which a test must set before creating the object; being static,
    /// it stays set for later tests.
    /// </summary>
    public class GuiCaller : MonoBehaviour
    {
        public static Action Draw;
        void OnGUI() { Draw(); }
    }

    public class ItemsScreen : GuiScreen
    {
        public GuiItemsBox Box;
        /// <summary>
        /// With no box it fills the canvas with one box, whose drawn rect is the canvas as mapped
        /// onto the screen.
        /// </summary>
        protected override void DrawGui()
        {
            if (Box != null) Box.ProcessGui();
            else GUI.Box(new Rect(0, 0, NativeWidth, NativeHeight), "canvas");
        }
    }

    public class BoxItem : IItemsBoxElement
    {
        public string Name;
        public Vector2 Size { get; set; }
        /// <summary>
        /// The label's rect is the place the layout gave the item, which the tests read back from
        /// GuiLog.
        /// </summary>
        public void Draw(Rect p_rect) { GUI.Label(p_rect, Name); }
    }

    /// <summary>The host's hand on the mouse (GUI coordinates, top-left origin) and its patience.</summary>
    public static class GuiHost
    {
        public static void Click(float p_x, float p_y)
        {
            // GUI y counts down from the top and the mouse's up from the bottom: y 10 on a
            // 768-high screen is 758.
            UnityHost.SetMouse(p_x, Screen.height - p_y, true);
            UnityHost.Step();
            UnityHost.SetMouse(p_x, Screen.height - p_y, false);
            UnityHost.Step();
        }

        public static void Click(string p_button)
        {
            // The last button of that text drawn. Its rect is already in GUI coordinates, so its
            // centre goes to the other Click as is.
            Rect r = GuiLog.Drawn.Last(d => d.Kind == "Button" && d.Text == p_button).ScreenRect;
            Click(r.center.x, r.center.y);
        }

        /// <summary>Steps frames until the condition holds, for at most 10 s of real time.</summary>
        public static void StepUntil(Func<bool> p_condition)
        {
            // Real time, not frames: the server answers on its own thread, and the Sleep gives it
            // room.
            Stopwatch watch = Stopwatch.StartNew();
            while (!p_condition() && watch.ElapsedMilliseconds < 10000)
            {
                UnityHost.Step();
                Thread.Sleep(1);
            }
            // Asserted again so that a timeout fails the test here.
            Assert.True(p_condition());
        }

        /// <summary>
        /// Drawings without text, such as textures, are left out.
        /// </summary>
        public static string[] Texts() { return GuiLog.Drawn.Where(d => !string.IsNullOrEmpty(d.Text)).Select(d => d.Text).ToArray(); }

        public static void Near(Rect p_rect, float p_x, float p_y, float p_width, float p_height)
        {
            Assert.True(Math.Abs(p_rect.x - p_x) < 0.05f && Math.Abs(p_rect.y - p_y) < 0.05f &&
                        Math.Abs(p_rect.width - p_width) < 0.05f && Math.Abs(p_rect.height - p_height) < 0.05f, p_rect.ToString());
        }
    }

    public class GuiTests : EngineTest
    {
        [Fact]
        public void DialogsShowTheirMessageRunTheClickedButtonsHandlerAndClose()
        {
            UnityHost.RegisterScene("dialog", () => new GameObject("GUI", typeof(GuiWindowManager)));
            UnityHost.LoadScene("dialog");
            string said = null;
            GuiDialogBoxManager.ShowDialogYesNo("Save the page?", "Question", () => said = "yes", () => said = "no");
            UnityHost.Step();
            // Title, message, then the buttons in order.
            Assert.Equal(new[] { "Question", "Save the page?", "Yes", "No" }, GuiHost.Texts());
            GuiHost.Click("No");
            Assert.Equal("no", said);
            // Nothing is drawn after the click: the dialog closed.
            Assert.Empty(GuiLog.Drawn);

            GuiDialogBoxManager.ShowDialogOk("Saved", "Info", () => said = "ok");
            UnityHost.Step();
            Assert.Equal(new[] { "Info", "Saved", "OK" }, GuiHost.Texts());
            GuiHost.Click("OK");
            Assert.Equal("ok", said);
            Assert.Empty(GuiLog.Drawn);
        }

        [Fact]
        public void WindowManagerDrawsItsVisibleWindowsInOrderAndWarnsOfUnknownOnes()
        {
            GuiWindowManager manager = new GameObject("GUI").AddComponent<GuiWindowManager>();
            Guid[] ids = new[] { "A", "B", "C" }.Select(c =>
            {
                Guid id = manager.CreateWindow(p_data => GUI.Label(new Rect(0, 0, 10, 10), (string)p_data));
                manager.SetWindowCaption(id, c);
                manager.SetWindowUserData(id, c.ToLower());
                return id;
            }).ToArray();
            // Shown in reverse order, yet drawn in creation order below; B, never shown, is not
            // drawn.
            manager.ShowWindow(ids[2], true);
            manager.ShowWindow(ids[0], true);
            UnityHost.Step();
            // Each window draws its caption, then its function draws the user data.
            Assert.Equal(new[] { "A", "a", "C", "c" }, GuiHost.Texts());
            GuiHost.Near(GuiLog.Drawn[1].ScreenRect, 256, 284, 10, 10);

            manager.DestroyWindow(ids[0]);
            // The id is now unknown: an empty caption, and a warning in the log.
            Assert.Equal(string.Empty, manager.GetWindowCaption(ids[0]));
            Assert.True(Logged("unregistered window"));
        }

        static GuiItemsBox ItemsBox(IItemsBoxElementsLayout p_layout)
        {
            // Items a 50 x 20, b 90 x 30 and c 50 x 10 in a 200 x 300 box at (100, 100).
            GuiItemsBox box = new GuiItemsBox(new Rect(100, 100, 200, 300));
            if (p_layout != null) box.ItemsLayout = p_layout;
            box.AddItemsRange(new IItemsBoxElement[]
            {
                new BoxItem { Name = "a", Size = new Vector2(50, 20) },
                new BoxItem { Name = "b", Size = new Vector2(90, 30) },
                new BoxItem { Name = "c", Size = new Vector2(50, 10) },
            });
            ItemsScreen screen = new GameObject("screen").AddComponent<ItemsScreen>();
            // The native size matches the 1024 x 768 screen the clicks assume, so box coordinates
            // are screen pixels.
            screen.NativeWidth = 1024;
            screen.NativeHeight = 768;
            screen.Box = box;
            return box;
        }

        [Theory]
        [InlineData(0, "5,5,50 60,5,90 5,40,50")]      // flow: own sizes, wraps the item that passes the width
        [InlineData(1, "5,5,50 100,5,90 5,40,50")]     // grid: cells of the largest item, two to a row
        [InlineData(2, "0,5,200 0,30,200 0,65,200")]   // list: one full-width line each
        public void ItemsBoxLayoutsPlaceAndWrapItems(int p_layout, string p_places)
        {
            // Layout 0 keeps the box's own default.
            ItemsBox(p_layout == 0 ? null : new GuiItemsBoxListLayout(p_layout == 1));
            UnityHost.Step();
            // Positions are relative to the box. Flow: a at 5 and b at 5 + 50 + 5 = 60; c at 155
            // would end at 205 > 200, so it wraps to y 5 + 30 + 5 = 40. Grid: 90-wide cells, so b
            // is at 100. List: y 5, then 5 + 20 + 5 = 30, then 30 + 30 + 5 = 65.
            Assert.Equal(p_places, string.Join(" ", GuiLog.Drawn.Where(d => d.Kind == "Label").Select(d => (d.ScreenRect.x - 100) + "," + (d.ScreenRect.y - 100) + "," + d.ScreenRect.width)));
        }

        [Fact]
        public void GridLayoutKeepsItsLastColumnInsideThePlacement()
        {
            List<IItemsBoxElement> items = Enumerable.Range(0, 4).Select(i => (IItemsBoxElement)new BoxItem { Size = new Vector2(100, 20) }).ToList();
            List<Rect> places = new GuiItemsBoxListLayout(true).EvaluateItemsPlaces(new Rect(0, 0, 400, 100), items);
            // With the 5-unit margins seen above, four 100-wide items do not fit in 400, so the
            // grid must take fewer columns rather than run past the edge.
            Assert.True(places.Max(p => p.xMax) <= 400);
        }

        [Fact]
        public void ItemsBoxSelectsByHoverOrClickAndPicksByClickOrDoubleClick()
        {
            GuiItemsBox box = ItemsBox(null);
            List<string> picked = new List<string>();
            box.ItemPicked += p_item => picked.Add(((BoxItem)p_item).Name);
            box.PickByDoubleClick = true;
            // a spans (105, 105) to (155, 125) and c spans (105, 140) to (155, 150) in GUI
            // coordinates.
            GuiHost.Click(110, 110);                          // a
            Assert.Equal(0, box.SelectedIndex);
            // Clicks 20 frames apart no longer pair as a double click.
            UnityHost.Step(20);
            GuiHost.Click(110, 110);
            Assert.Empty(picked);                          // too late for a double click
            GuiHost.Click(110, 110);
            Assert.Equal(new[] { "a" }, picked);
            GuiHost.Click(110, 110);                          // a, then at once c: c's first click
            GuiHost.Click(110, 145);
            Assert.Equal(2, box.SelectedIndex);
            UnityHost.SetMouse(50, 768 - 50, false);      // out of the box and back: a first click again
            UnityHost.Step(20);
            GuiHost.Click(110, 145);
            Assert.Equal(new[] { "a" }, picked);
            // (250, 350) lies inside the box but on no item.
            GuiHost.Click(250, 350);                          // an empty place clears the selection
            Assert.Equal(-1, box.SelectedIndex);

            box.PickByDoubleClick = false;
            // b spans (160, 105) to (250, 135); 768 - 115 turns GUI y into mouse y.
            UnityHost.SetMouse(170, 768 - 115, false);    // over b
            UnityHost.Step(10);
            // Hovering at first only highlights.
            Assert.Equal(-1, box.SelectedIndex);
            Assert.Contains(GuiLog.Drawn, d => d.Kind == "DrawTexture" && d.Color == box.HighlightColor);
            UnityHost.Step(20);                            // half a second over it
            Assert.Equal(1, box.SelectedIndex);
            UnityHost.Step();                              // a selected item is not highlighted
            Assert.DoesNotContain(GuiLog.Drawn, d => d.Kind == "DrawTexture" && d.Color == box.HighlightColor);
            GuiHost.Click(110, 145);                          // c
            // Without double click, a single click both picks and selects.
            Assert.Equal(new[] { "a", "c" }, picked);
            Assert.Equal(2, box.SelectedIndex);
        }

        [Theory]
        [InlineData(GuiScaling.GuiScaleMode.Stretch, 1920, 1080, 0, 0, 1920, 1080)]
        [InlineData(GuiScaling.GuiScaleMode.Crop, 1920, 1080, 0, -180, 1920, 1440)]
        [InlineData(GuiScaling.GuiScaleMode.Crop, 600, 1000, -366.667f, 0, 1333.333f, 1000)]
        [InlineData(GuiScaling.GuiScaleMode.Center, 1920, 1080, 240, 0, 1440, 1080)]
        [InlineData(GuiScaling.GuiScaleMode.Center, 600, 1000, 0, 275, 600, 450)]
        public void GuiScreenMapsItsCanvasOntoTheScreen(GuiScaling.GuiScaleMode p_mode, int p_width, int p_height, float p_x, float p_y, float p_w, float p_h)
        {
            // The canvas is 800 x 600. Crop on 1920 x 1080 fills the width: height 1440, y = (1080
            // - 1440) / 2 = -180. On 600 x 1000 it fills the height: width 1333.3, x = -366.7.
            // Center fits inside: 1440 wide at x 240, or 450 high at y 275.
            UnityHost.SetScreen(p_width, p_height);
            ItemsScreen screen = new GameObject("screen").AddComponent<ItemsScreen>();
            screen.ScaleMode = p_mode;
            UnityHost.Step();
            GuiHost.Near(GuiLog.Drawn.Single().ScreenRect, p_x, p_y, p_w, p_h);
            UnityHost.SetMouse(0, 0, false);               // the display's bottom-left corner on the 800x600 canvas
            Vector2 mouse = screen.ScreenMousePosition;
            // In GUI coordinates the bottom-left is (0, p_height); Crop on 1920 x 1080, for
            // example, gives (0, 1260 / 1440 * 600) = (0, 525).
            GuiHost.Near(new Rect(mouse.x, mouse.y, 0, 0), -p_x / p_w * 800, (p_height - p_y) / p_h * 600, 0, 0);
            Vector3 corner = screen.ScreenPoint(new Vector3(800, 600, 0));   // the canvas' bottom-right corner on the display
            GuiHost.Near(new Rect(corner.x, corner.y, 0, 0), p_x + p_w, p_y + p_h, 0, 0);
        }

        [Fact]
        public void DrawingDrawsLinesRectsAndBeziers()
        {
            GuiCaller.Draw = () =>
            {
                Drawing.DrawLine(new Vector2(10, 10), new Vector2(110, 10), 2, Color.red);
                Drawing.DrawLine(new Vector2(110, 20), new Vector2(10, 20), 2);
                Drawing.DrawRect(new Rect(200, 200, 100, 50), 2, Color.green);
                Drawing.DrawBezier(new Vector2(0, 300), new Vector2(0, 400), new Vector2(100, 300), new Vector2(100, 400), 1, 2);
            };
            new GameObject("gui", typeof(GuiCaller));
            UnityHost.Step();
            List<GuiDraw> d = GuiLog.Drawn;
            // Two lines, the rect as four sides, and the curve as two segments.
            Assert.Equal(8, d.Count);
            // A line of width 2 is a band centred on it: y 10 gives y 9 to 11.
            GuiHost.Near(d[0].ScreenRect, 10, 9, 100, 2);
            GuiHost.Near(d[1].ScreenRect, 10, 19, 100, 2);    // drawn backwards, the same band
            GuiHost.Near(d[2].ScreenRect, 200, 199, 100, 2);
            // The sides in order: top, right at 300 - 1, bottom at 250 - 1, left at 200 - 1.
            GuiHost.Near(d[3].ScreenRect, 299, 200, 2, 50);
            GuiHost.Near(d[4].ScreenRect, 200, 249, 100, 2);
            GuiHost.Near(d[5].ScreenRect, 199, 200, 2, 50);
            // A line drawn with no colour comes out white; all the rect's sides take its green.
            Assert.Equal(new[] { Color.red, Color.white, Color.green, Color.green }, d.Take(4).Select(x => x.Color));
            Assert.InRange(d[6].ScreenRect.xMax, 50f, 51f);  // the curve's middle, (50, 375), joins the segments
            Assert.InRange(d[7].ScreenRect.yMax, 375f, 376f);
        }
    }

    /// <summary>Answers every request with "reply to PATH" once Gate is open; records "METHOD RAWURL BODY".</summary>
    sealed class TestServer : IDisposable
    {
        readonly HttpListener m_listener = new HttpListener();
        public readonly List<string> Seen = new List<string>();
        public readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);
        public readonly string Url;

        public TestServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 makes the OS choose a free port; the probe is stopped so that HttpListener
            // can bind it.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/game";
            // The prefix is the root, so paths under "/game" are served.
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (m_listener.IsListening)
            {
                try
                {
                    HttpListenerContext c = m_listener.GetContext();
                    string body = new StreamReader(c.Request.InputStream, Encoding.Latin1).ReadToEnd();
                    // Seen is written here, on the server thread.
                    lock (Seen) Seen.Add(c.Request.HttpMethod + " " + c.Request.RawUrl + " " + body);
                    // Held while the test keeps Gate reset, for at most 10 s, so requests stay
                    // pending.
                    Gate.Wait(10000);
                    byte[] reply = Encoding.UTF8.GetBytes("reply to " + c.Request.Url.AbsolutePath);
                    c.Response.OutputStream.Write(reply, 0, reply.Length);
                    c.Response.Close();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener; that ends the thread.
                    return;
                }
            }
        }

        public void Dispose()
        {
            // Opened first so that a held reply does not keep the serving thread waiting.
            Gate.Set();
            m_listener.Close();
        }
    }

    public class WebTests : EngineTest
    {
        static WWWManager Scene(TestServer p_server, bool p_error_handler)
        {
            WWWManager www = new GameObject("WWW").AddComponent<WWWManager>();
            // Both URLs point at the test server, so local and remote requests both reach it.
            www.LocalServerURL = www.RemoteServerURL = p_server.Url;
            www.DefaultServer = WWWManager.ServerType.LocalServer;
            new GameObject("GUI").AddComponent<GuiWindowManager>();
            // Set only when asked, which the error tests vary.
            if (p_error_handler) www.OnCriticalError = new GameObject("errors", typeof(Demo_WWWErrorHandler));
            return www;
        }

        [Fact]
        public void WWWManagerRunsGetAndPostRequestsOfAPackThenCallsItsHandler()
        {
            using (TestServer server = new TestServer())
            {
                WWWManager www = Scene(server, false);
                new GameObject("indicator").AddComponent<WWWManagerGui>().LoadImage = new Texture2D(8, 8);
                WWWRequest get = new WWWRequest(WWWManager.Url("find")) { ParametersMethod = WWWRequest.ParametersMethodType.Get };
                get.AddParameter("q", "a b+c");
                get.AddParameter("n", 2);
                get.AddParameter("t", "x&y=z#1%");
                WWWRequest post = new WWWRequest(www.MakeUrl("save", WWWManager.ServerType.RemoteServer));
                post.AddParameter("page", 3);
                post.AddBinaryData("shot", new byte[] { 1, 2, 3 });
                WWWRequest refused = new WWWRequest(WWWManager.Url("find")) { ParametersMethod = WWWRequest.ParametersMethodType.Get };
                refused.AddBinaryData("shot", new byte[] { 1 });
                string text = null;
                bool done = false;
                get.OnDone += p_www => text = WWWResult.AsUTF8Text(p_www);
                // Closed so the requests stay pending and the indicator is drawn for a frame.
                server.Gate.Reset();
                www.Run(get);
                // The null entry does not stop the pack; done waits for get's text.
                www.NotifyMany(new[] { get, post, refused, null }, () => done = text != null);
                UnityHost.Step();
                // The indicator sits 40 in from the bottom-right of the 1024 x 768 screen.
                Assert.Equal(new Vector2(984, 728), GuiLog.Drawn.Single(d => d.Kind == "DrawTexture").ScreenRect.center);
                server.Gate.Set();
                GuiHost.StepUntil(() => done);
                UnityHost.Step();
                // One frame later the indicator is gone.
                Assert.Empty(GuiLog.Drawn);
                Assert.Equal("reply to /game/find", text);
                // A binary part on a GET request is refused with this log.
                Assert.True(Logged("but method is not POST!"));
                // Reserved characters are percent-encoded, and the space becomes %20, not +.
                Assert.Contains("GET /game/find?q=a%20b%2Bc&n=2&t=x%26y%3Dz%231%25 ", server.Seen);
                string sent = server.Seen.Single(s => s.StartsWith("POST /game/save "));
                Assert.Contains("name=\"page\"\r\n\r\n3\r\n", sent);
                Assert.Contains("name=\"shot\"; filename=\"shot\"", sent);
                Assert.Contains("\u0001\u0002\u0003", sent);
            }
        }

        [Theory]
        [InlineData(true, true)]     // critical, to OnCriticalError as DoAction: an OK dialog
        [InlineData(true, false)]    // critical with no one to tell: logged as an error
        [InlineData(false, true)]    // ordinary: logged, the request counts as done
        public void ContentErrorsOfCriticalRequestsGoToOnCriticalError(bool p_critical, bool p_handler)
        {
            using (TestServer server = new TestServer())
            {
                WWWManager www = Scene(server, p_handler);
                // true makes the request critical.
                WWWRequest request = new WWWRequest(WWWManager.Url("page.xml"), p_critical);
                request.OnDone += p_www => WWWResult.AsUTF8Xml(p_www);   // the reply is no XML
                bool done = false;
                www.NotifyMany(new[] { request }, () => done = true);
                GuiHost.StepUntil(() => done);
                // A frame for the dialog to draw.
                UnityHost.Step();
                string error = "Critical error when request [" + server.Url + "/page.xml]";
                Assert.Equal(p_critical && p_handler ? new[] { "WWW Error", error, "OK" } : new string[0], GuiHost.Texts());
                Assert.Equal(p_critical && !p_handler, UnityHost.Log.Exists(e => e.Type == LogType.Error && e.Message.Contains(error)));
                Assert.Equal(!p_critical, Logged("content error"));
            }
        }

        [Fact]
        public void MakeUrlBuildsTheUrlsOfTheThreeServers()
        {
            WWWManager www = new GameObject("WWW").AddComponent<WWWManager>();
            UnityHost.SetDataPaths("data", "/persistent");
            // Unset server URLs give these defaults.
            Assert.Equal("http://www.localserver/game/a.xml", www.MakeUrl("a.xml", WWWManager.ServerType.LocalServer));
            Assert.Equal("http://remoteserver/game/a.xml", www.MakeUrl("a.xml", WWWManager.ServerType.RemoteServer));
            // Outside the editor the static Url builds on the persistent path.
            Assert.Equal("file:///persistent/../App/WebResources/a.xml", WWWManager.Url("a.xml"));
            UnityHost.SetEditor(true);
            // In the editor it builds on the data path, and an empty name adds no slash.
            Assert.Equal("file:///data/../App/WebResources", www.MakeUrl(""));
            UnityHost.SetPlatform(RuntimePlatform.OSXWebPlayer);
            Assert.Equal("/data/../App/WebResources/a.xml", www.MakeUrl("a.xml"));
        }

        [Fact]
        public void WWWResultGivesTheContentOrThrowsAContentError()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wwwresult-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(dir + "/page.xml", "<page>7</page>");
                File.WriteAllText(dir + "/bad.xml", "<page>");
                File.WriteAllText(dir + "/bom.xml", "<page>8</page>", new UTF8Encoding(true));
                File.WriteAllBytes(dir + "/cover.png", new Texture2D(4, 2).EncodeToPNG());
                byte[] ogg = new byte[64];
                Encoding.ASCII.GetBytes("OggS").CopyTo(ogg, 0);
                ogg[26] = 1;
                BitConverter.GetBytes(88200L).CopyTo(ogg, 6);
                BitConverter.GetBytes(44100).CopyTo(ogg, 40);
                File.WriteAllBytes(dir + "/song.ogg", ogg);
                File.WriteAllText(dir + "/song.wav", "RIFF....WAVEfmt ");
                UnityHost.RegisterBundle(dir + "/book.bundle", () => new UnityEngine.Object[] { new TextAsset("x") { name = "text" } });
                // One frame lets a local load finish before it is read.
                Func<string, WWW> load = p_name => { WWW w = new WWW("file://" + dir + "/" + p_name); UnityHost.Step(); return w; };

                Assert.Equal("7", WWWResult.AsUTF8Xml(load("page.xml")).DocumentElement.InnerText);
                // A UTF-8 byte-order mark does not stop the XML parse.
                Assert.Equal("8", WWWResult.AsUTF8Xml(load("bom.xml")).DocumentElement.InnerText);
                // As text, malformed XML comes back as it is.
                Assert.Equal("<page>", WWWResult.AsUTF8Text(load("bad.xml")));
                WWW png = load("cover.png");
                // Instance ids count down by one per object here, so the next texture made gets
                // this id.
                int next_id = new Texture2D(1, 1).GetInstanceID() - 1;
                Assert.Equal(next_id, WWWResult.AsTexture(png).GetInstanceID());   // one texture made, the one returned
                Assert.Equal(2, WWWResult.AsTexture(load("cover.png")).height);
                Assert.Equal(2f, WWWResult.AsAudio(load("song.ogg")).length);
                Assert.NotNull(WWWResult.AsAssetBundle(load("book.bundle")).Load("text"));
                Assert.Throws<WWWContentError>(() => WWWResult.AsUTF8Xml(load("bad.xml")));
                // A missing file is a content error too.
                Assert.Throws<WWWContentError>(() => WWWResult.AsUTF8Text(load("none.txt")));
                Assert.Throws<WWWContentError>(() => WWWResult.AsTexture(load("page.xml")));
                Assert.Throws<WWWContentError>(() => WWWResult.AsAudio(load("song.wav")));
                Assert.Throws<WWWContentError>(() => WWWResult.AsAssetBundle(load("page.xml")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

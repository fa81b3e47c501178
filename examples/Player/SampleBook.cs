// The example's Unity part: the scenes and the sample book, built in code as the editor would have
// built them. The book has three pages, one asset bundle each, a description and an index bundle;
// for the shell a book bundle named for the platform. Art and sound are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using UIES;
using UnityEngine;

/// <summary>
/// Builds everything the player loads: Setup registers each bundle and scene under a path or name
/// together with a callback, and these callbacks create the objects in code each time they run.
/// </summary>
public static class SampleBook
{
    public const string StartScene = "ndbook-start";
    public const string PlayerScene = "ndbook-player";
    public const string ShellScene = "ndbook-shell";
    /// <summary>
    /// Each name serves three purposes: it is a page bundle's file name in StreamingAssets, the
    /// name of that bundle's page root, and an entry in the description's page list.
    /// </summary>
    public static readonly string[] Pages = { "Page-1", "Page-2", "Page-3" };
    /// <summary>
    /// All three pages use this same text.
    /// </summary>
    public const string PageText =
        "%%text name=PageText;timing=true\n" +
        "<0>Once upon a time <1>there was a little book <2.5>that turned its own pages.";

    /// <summary>
    /// Stays null until Setup runs, so StreamingAssets is only meaningful after that.
    /// </summary>
    public static string DataPath { get; private set; }
    public static string StreamingAssets { get { return DataPath + "/StreamingAssets"; } }
    public static string ShellBooks { get { return Application.persistentDataPath + "/Books"; } }

    /// <summary>Sets up the host as the player would start on this machine, writes the book into
    /// p_folder and registers the scenes.</summary>
    public static void Setup(string p_folder)
    {
        // Reset comes first. DataPath is set next because every bundle path registered below is
        // built from it.
        UnityHost.Reset();
        UnityHost.SetScreen(1024, 768);
        UnityHost.SetPlatform(RuntimePlatform.OSXPlayer);
        DataPath = Path.GetFullPath(Path.Combine(p_folder, "Data"));
        UnityHost.SetDataPaths(DataPath, Path.GetFullPath(Path.Combine(p_folder, "Persistent")));
        UnityHost.SetLayer(8, "OffscreenRender");
        UnityHost.SetLayer(9, "Invisible");

        // The two descriptions built here and at 719 differ only in their object's name.
        UnityHost.RegisterBundle(StreamingAssets + "/Book-Description.bundle", () => new UnityEngine.Object[] { Description("Book-Description") });
        UnityHost.RegisterBundle(StreamingAssets + "/Book-Index.bundle", () => new UnityEngine.Object[] { Index() });
        for (int i = 0; i < Pages.Length; i++)
        {
            // The loop variable is copied so that each callback keeps its own index. If the lambda
            // captured i instead, every callback would read Pages.Length after the loop ends and
            // index past the array.
            int page = i;
            // There is no extension, so the path is StreamingAssets, a slash, and the page name.
            // NDBPagesSourceMultipleBundles forms its URLs the same way, as BundlePath followed by
            // the name.
            UnityHost.RegisterBundle(StreamingAssets + "/" + Pages[i], () => Page(page));
        }
        // This is the shell's book bundle. Its "-osx" suffix matches the platform set above.
        UnityHost.RegisterBundle(ShellBooks + "/sample-osx.bundle", () => new UnityEngine.Object[] { Description("Book.Description") });

        UnityHost.RegisterScene(StartScene, BuildStartScene);
        UnityHost.RegisterScene(PlayerScene, BuildPlayerScene);
        UnityHost.RegisterScene(ShellScene, BuildShellScene);
    }

    static Texture2D Blank(int p_width, int p_height) { return new Texture2D(p_width, p_height); }

    /// <summary>
    /// The parent is assigned before the position, so the position is relative to the parent. With
    /// no parent, the local position is the world position.
    /// </summary>
    static GameObject Asset(string p_name, GameObject p_parent, Vector3 p_position, params Type[] p_components)
    {
        GameObject go = UnityHost.NewAsset(p_name, p_components);
        if (p_parent != null) go.transform.parent = p_parent.transform;
        go.transform.localPosition = p_position;
        return go;
    }

    static UIButton Button(string p_name, GameObject p_parent, Vector3 p_position, GameObject p_target, string p_method)
    {
        UIButton button = Asset(p_name, p_parent, p_position, typeof(UIButton)).GetComponent<UIButton>();
        button.width = button.height = 100f;
        button.messageTarget = p_target;
        button.messageMethod = p_method;
        return button;
    }

    // ------------------------------------------------------------------ bundles

    static GameObject Description(string p_name)
    {
        // The screen size in the parameters is the same 1024 x 768 that Setup gives the host.
        NDBookDescription desc = Asset(p_name, null, Vector3.zero, typeof(NDBookDescription)).GetComponent<NDBookDescription>();
        desc.Parameters = new BookParameters { Name = "The Little Book", Version = 1, ScreenWidth = 1024, ScreenHeight = 768, BackgroundColor = new Color(0.9f, 0.85f, 0.7f, 1f) };
        desc.Cover = Blank(300, 200);
        desc.Pages = new List<string>(Pages);
        return desc.gameObject;
    }

    static GameObject Index()
    {
        GameObject root = Asset("Book-Index", null, Vector3.zero, typeof(DefaultBookIndex));
        DefaultBookIndex index = root.GetComponent<DefaultBookIndex>();
        index.PageBlocks = Asset("Blocks", root, Vector3.zero);
        for (int i = 0; i < Pages.Length; i++)
        {
            // Elements are spaced 300 units apart along x, so Element-1, Element-2 and Element-3
            // sit at 0, 300 and 600.
            GameObject element = Asset("Element-" + (i + 1), index.PageBlocks, new Vector3(i * 300f, 0f, 0f), typeof(NDBIndexElement));
            element.GetComponent<NDBIndexElement>().PageIndex = i;
            UIButton button = element.AddComponent<UIButton>();
            button.width = 200f;
            button.height = 150f;
            button.messageMethod = "Selected";
        }
        index.ButtonsYPosition = -300f;
        index.ButtonPrev = Button("Prev", root, Vector3.zero, root, "PrevBlock").gameObject;
        index.ButtonNext = Button("Next", root, Vector3.zero, root, "NextBlock").gameObject;
        index.ButtonBackToBook = Button("BackToBook", root, Vector3.zero, root, "BackToBook").gameObject;
        return root;
    }

    /// <summary>
    /// Returns the page root with its controls object. The root is named after the page, so
    /// bundle.Load(pageName) in NDBPagesSourceMultipleBundles finds it by that name.
    /// </summary>
    public static UnityEngine.Object[] Page(int p_index)
    {
        string name = Pages[p_index];
        GameObject controls = Asset(name + "-Controls", null, Vector3.zero, typeof(DefaultPageController));
        DefaultPageController controller = controls.GetComponent<DefaultPageController>();
        controller.ButtonsSideOffset = 70f;
        controller.ButtonsBottomOffset = -60f;
        controller.PrevButton = Button("Prev", controls, Vector3.zero, controls, "ChangeToPrevPage");
        controller.NextButton = Button("Next", controls, Vector3.zero, controls, "ChangeToNextPage");
        controller.IndexButton = Button("Index", controls, Vector3.zero, controls, "SwitchToIndex");

        // The root carries both NDBObject and NDBPage. NDBPagesManager needs the NDBPage on the
        // instance it creates, and when it releases the page, the NDBObject makes it remove the
        // page through RemoveFromScene instead of destroying the object directly.
        GameObject root = Asset(name, null, Vector3.zero, typeof(NDBObject), typeof(NDBPage));
        NDBPage page = root.GetComponent<NDBPage>();
        page.PagePrefab = controls;
        page.PageIndex = p_index;
        page.PageText = new TextAsset(PageText) { name = name + "-Text" };
        page.AmbientSound = UnityHost.NewAudioClip(name + "-Ambient", 6f);
        page.AnnouncerSound = UnityHost.NewAudioClip(name + "-Narration", 4f);
        Asset("Text", root, new Vector3(0f, 200f, -1f), typeof(NDBPageText));
        return new UnityEngine.Object[] { root, controls };
    }

    // ------------------------------------------------------------------ scenes

    static void BuildStartScene()
    {
        NDBookMain main = new GameObject("Main", typeof(NDBookMain)).GetComponent<NDBookMain>();
        main.LoadImage = Blank(64, 64);
        new GameObject("Startup parameters", typeof(NDBookStarupParameters), typeof(KeepItAlive));
    }

    static void BuildPlayerScene()
    {
        GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(NDBCameraInitialization));
        // Camera.main finds the camera by this tag. TouchObject.screenToWorldX relies on it.
        cam.tag = "MainCamera";

        // The pages manager and its source must share one object, because NDBPagesManager looks
        // for its INDBPagesSource on its own gameObject.
        GameObject pages = new GameObject("PagesManager", typeof(NDBPagesManager), typeof(NDBPagesSourceMultipleBundles), typeof(NDBPagesSourceInitialization));
        GameObject changer = new GameObject("Changer", typeof(PageRoller), typeof(BezierDeformer));
        changer.SetActive(false);
        PageRoller roller = changer.GetComponent<PageRoller>();
        roller.Page1Material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = Blank(4, 4) };
        roller.Page2Material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = Blank(4, 4) };

        NDBook book = new GameObject("Book", typeof(NDBook), typeof(NDBookInitialization)).GetComponent<NDBook>();
        book.PagesManager = pages;
        book.Changer = changer;

        new GameObject("Manager", typeof(NDBManager), typeof(NDBManagerInitialization));
        new GameObject("Strokes", typeof(NDBStrokeProcessor));
        // TouchObject reads its touches from TouchDevice.Touches.
        new GameObject("Touch", typeof(TouchDevice));
        new GameObject("RTT", typeof(NDBRTTService));
        // NDBSoundSystem requires EventsAutoSubscriber, so Unity adds that component when it
        // creates this object.
        new GameObject("Sound", typeof(NDBSoundSystem));
    }

    static void BuildShellScene()
    {
        new GameObject("Shell", typeof(NDBooksShell)).GetComponent<NDBooksShell>().BookPlayerScene = PlayerScene;
        new GameObject("Bundles", typeof(AssetBundleManager));
        // "Books" is the same folder name that ShellBooks ends with.
        new GameObject("WWW", typeof(WWWManager)).GetComponent<WWWManager>().LocalFileSystemPath = "Books";
        NDBookStarupParameters parameters = new GameObject("Startup parameters", typeof(NDBookStarupParameters), typeof(KeepItAlive)).GetComponent<NDBookStarupParameters>();
        // The trailing slash lets a page name be appended directly, giving for example
        // .../StreamingAssets/Page-1.
        parameters.BundlePath = "file://" + StreamingAssets + "/";
        // Index builds a new object every time it is called, so the shell holds an index separate
        // from the one in the index bundle.
        parameters.BookIndexPrefab = Index();
    }
}

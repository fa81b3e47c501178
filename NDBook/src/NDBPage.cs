/*
 * Drives one book page. On Awake it creates a page root when an index generator or a book is in
 * the scene, instantiates the page prefab under that root, fills every child NDBPageText from the
 * tagged PageText asset and places the page relative to the main camera. Start places it again,
 * and Update re-places it each frame while no NDBook exists. Page-start and announcer events drive
 * sound through the Events bus.
 */
using UnityEngine;
using System.Collections.Generic;


public class NDBPage : MonoBehaviour
{
    public AudioClip AmbientSound;
    public AudioClip AnnouncerSound;
    public GameObject PagePrefab;
    public TextAsset PageText;

    public bool IncludeInBuild = true;

    public int PageIndex;

    public GameObject PageRoot;

    #region Internal Scene stuff

    [UnityEngine.SerializeField]
    List<Material> m_atlasMaterials;

    public static bool IsIndexBuildingMode
    {
        get
        {
            return GameObject.FindObjectOfType(typeof(NDBIndexResourcesGenerator)) != null;
        }
    }

    [UnityEngine.SerializeField]
    public GameObject PageInstance;

    public List<Material> Atlases
    {
        get
        {
            // Stupid trick for generation of resources
            // I could not serialize field marked as [System.NonSerialized] because 
            // it is needs for array init... I do not know has a better workaround
            if(m_atlasMaterials == null)
            {
                m_atlasMaterials = new List<Material>();
            }
            return m_atlasMaterials;
        }
    }

    void Awake()
    {
        // The root is created first so that the new page instance can be parented under it.
        InitializePageRoot();
        InitiliazeScene();
    }

    void Start()
    {
        SetupPosition();
    }

    /// <summary>
    /// Parses PageText once and hands the same source to every NDBPageText found by
    /// GetComponentsInChildren, which by default skips inactive ones. Does nothing when there is no
    /// text asset.
    /// </summary>
    public void RefreshTextBlocks()
    {
        if (PageText == null)
        {
            return;
        }

        ITextSource ts = new TextSource_FromTagText(PageText.text);
        foreach (var pgt in GetComponentsInChildren<NDBPageText>())
        {
            pgt.SetText(ts);
        }
    }


    /// <summary>
    /// A PageInstance that is already set is reused and not instantiated again. Without a prefab it
    /// logs an error and returns before refreshing text or position.
    /// </summary>
    public void InitiliazeScene()
    {
        if (PageInstance == null)
        {
            if (PagePrefab == null)
            {
                Logs.LogE("Page prefab not specified for [{0}]", gameObject);
                return;
            }

            PageInstance = Instantiate(PagePrefab) as GameObject;
            if(PageRoot != null)
            {
                PageInstance.transform.parent = PageRoot.transform;
            }
        }

        RefreshTextBlocks();
        SetupPosition();
    }

    public void InitializePageRoot()
    { 
        // A root is made only inside an index build or a book; otherwise PageRoot keeps its
        // assigned value, and SetupPosition moves this object itself.
        bool is_need_page_root = IsIndexBuildingMode || RunAsBook;
        if (is_need_page_root)
    	{
			if (PageRoot == null)
			{
				PageRoot = new GameObject(string.Format("Page [{0}] Root", gameObject.name));
                PageRoot.transform.position = Vector3.zero;
                PageRoot.transform.rotation = Quaternion.identity;
	        }
		}               
    }

    void OnDisable()
    {
        if (PageInstance != null)
        {
        }
    }

    #endregion

    /// <summary>
    /// The page goes to the camera position shifted along z by orthographicSize minus 5, and the
    /// instance is shifted a further bounds half-depth plus 2 toward negative z. Example: camera at
    /// (0,0,-10) with size 8 gives page z -7; with extents.z 0.5 the instance lands at z -9.5.
    /// </summary>
    public void SetupPosition()
    { 
        Camera main_camera = Camera.main;
        if (main_camera != null)
        {
            Vector3 cameraPos = main_camera.transform.position;
            Vector3 pagePosition = cameraPos + new Vector3(0, 0, main_camera.orthographicSize - 5);

            if(PageRoot != null)
            {
                PageRoot.transform.position = pagePosition;
                transform.localPosition = Vector3.zero;
            }
            else
            {
                transform.position = pagePosition;
            }

            if (PageInstance != null)
            {


                Bounds pageBounds = BoundsEvaluator.GetBounds(gameObject);
                PageInstance.transform.position = pagePosition - new Vector3(0f, 0f, pageBounds.extents.z + 2f);
            }
        }
        else
        {
            Logs.LogW("Page position is not set ! Camera.main returned null !");
            if (PageInstance != null)
            {
                PageInstance.transform.position = new Vector3(0f, 0f, -0.1f);
            }
        }
    }

    void Update()
    { 
        // Inside a book the placement from Awake and Start is kept. Otherwise the page follows the
        // camera every frame, and RunAsBook's scene search also runs every frame.
        if (PageInstance != null && !RunAsBook)
        {
            SetupPosition();
        }
    }


    #region Messaging system

    public static bool RunAsBook
    {
        get
        {
            return GameObject.FindObjectOfType(typeof(NDBook)) != null;
        }
    }

    void OnPageStarted()
    {
	    Events.Self.Send<PlaySoundDesc>("NDBook.Sound.Play", new PlaySoundDesc(){Volume = 1f, Repeats = -1, Clip = AmbientSound});
        GameUtils.SendPageUnityMessage(this, "CatchMessage", "NDPAGE-READY");
    }

    [EventHandler(EventName = "NDBook.Game.AnnouncerEnabled")]
    void OnAnnouncerEnabled()
    {
        if (AnnouncerSound != null)
        {
            Events.Self.Send<AudioClip>("NDBook.Sound.PlayDictor", AnnouncerSound);
        }
    }

    [EventHandler(EventName = "NDBook.Game.AnnouncerDisabled")]
    void OnAnnouncerDisabled()
    {
        Events.Self.Send("NDBook.Sound.StopDictor");
    }
    #endregion
}

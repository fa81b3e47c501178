/*
 * Drives a paged book. It loads pages through an INDBPagesManager, turns them with an animated
 * changer that works on offscreen render textures, slides a book index in and out, and answers
 * named events for navigation and queries. A turn runs SwitchToPage, which acquires the new page,
 * then DoPageSwitching, which renders both pages to textures, hides them and hands the textures to
 * the changer. The changer's finish callback then releases one page and activates the other. The
 * m_page_changing_in_progress flag spans that chain. SetPageLayer moves hidden pages to an
 * invisible layer and gives each object its own layer back later.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Book main controller 
/// </summary>
[RequireComponent( typeof(EventsAutoSubscriber) )]
public class NDBook : MonoBehaviour
{
    public int NativeWidth = 1200;
    public int NativeHeight = 800;

    /// <summary>
    /// Gets or sets the width threshold defining pages switching.
    /// </summary>
    /// <value>
    /// The width of the page roll.
    /// </value>
    public int PageRollThreshold
    {
        // A third of the current screen width. For example, 1200 pixels gives 400, so a slide must
        // start within 400 pixels of the screen edge it moves away from.
        get { return (int)(Screen.width / 3.0f); }
    }

    public GameObject PagesManager;
    public GameObject Changer;
    public GameObject BookIndex;

    public bool   DebugDraw;

    /// <summary>
    /// Render textures for the outgoing and incoming page. They are prepared again through
    /// PrepareOffscreenTexture on each turn.
    /// </summary>
    public Texture m_texture_page0;
    public Texture m_texture_page1;

    /// <summary>
    /// Stays -1 until the first page has loaded, so the first switch to index 0 counts as a move
    /// forward.
    /// </summary>
    private int  m_active_page_index = -1;
    /// <summary>
    /// Cleared while the index slides in or out, so the Menu key is ignored during that motion.
    /// </summary>
    private bool m_can_switch_index = true;

    private NDBPage m_active_page;
    private bool    m_page_changing_in_progress;

    private bool    m_index_is_active;

    private INDBPagesManager m_pages_manager;
    /// <summary>
    /// Set by the EnablePageSwitchBySlide event; while it is false, sliding strokes are ignored.
    /// </summary>
    private bool m_page_switching_by_slide_enabled = true;


    void Awake()
    {
        // Every page load and release goes through the INDBPagesManager component found on this
        // object.
        Inv.Ensure(PagesManager != null, "Pages Manager not specified , book not initialized '{0}' !!!", gameObject);
        m_pages_manager = Inv.NotNull(Utils.CastAnyComponent<INDBPagesManager>(PagesManager));
    }

    private static int LayerBits(int p_layer)
    {
        // A mask with only the bit for the given layer set; layer 3 gives 8.
        return 1 << p_layer;
    }

    void OnDestroy()
    {
        // Both textures are handed back to Unity's pool of temporary render textures when the book
        // is destroyed.
        if (m_texture_page1 != null) RenderTexture.ReleaseTemporary((RenderTexture)m_texture_page1);
        if (m_texture_page0 != null) RenderTexture.ReleaseTemporary((RenderTexture)m_texture_page0);
    }

    IEnumerator Start()
    {
        // load first page
        yield return StartCoroutine(SwitchToPage(0, false));

        // The index is set only after the first page loads. Until then SwitchToPage finds no
        // active page and shows the page directly, without the changer.
        m_active_page_index = 0;
    }

    #region Page Switching implementation

    // The own layers of the objects of hidden pages, given back when their page shows.
    Dictionary<GameObject, int> m_own_layers = new Dictionary<GameObject, int>();

    void SetPageLayer(NDBPage p_page, int p_layer)
    {
        // Objects of released pages are dropped.
        foreach (GameObject gone in new List<GameObject>(m_own_layers.Keys))
        {
            // A destroyed GameObject compares equal to null through Unity's overloaded operator,
            // so entries for objects destroyed with a released page are removed here.
            if (gone == null) m_own_layers.Remove(gone);
        }

        // Hiding keeps each object's own layer and showing gives it back, so parts on other layers
        // than the page keep theirs.
        Utils.ProcessTransformHierarchy(p_page.PageRoot.transform, p_object =>
        {
            int own_layer;
            if (p_layer != NDBRTTService.Layer_Visible)
            {
                // Only the first hide records the layer, so hiding a page that is already hidden
                // keeps its real layer instead of the invisible one.
                if (!m_own_layers.ContainsKey(p_object))
                {
                    m_own_layers[p_object] = p_object.layer;
                }
                p_object.layer = p_layer;
            }
            else if (m_own_layers.TryGetValue(p_object, out own_layer))
            {
                // Objects with no recorded layer keep their current layer when the page is shown.
                p_object.layer = own_layer;
                m_own_layers.Remove(p_object);
            }
        });
    }

    void RenderPageToTexture(NDBPage p_page, Texture p_target_texture)
    {
        MonoBehaviourSingleton<NDBRTTService>.I.RenderObjectToTexture(p_page.PageRoot, p_target_texture);
    }

    IEnumerator DoPageSwitching(int p_new_page_index, NDBPage p_new_page, PageChangingDirection p_changing_direction, bool p_control_switching)
    {
        // Already set by SwitchToPage; cleared only by the changer's finish callback. If the changer
        // interface is missing, this stays true and Next and Prev are blocked.
        m_page_changing_in_progress = true;

        // prepare pages changer view
        yield return new WaitForEndOfFrame();

        // re-create render texture to fit screen resolution
        m_texture_page0 = MonoBehaviourSingleton<NDBRTTService>.I.PrepareOffscreenTexture(m_texture_page0);
        m_texture_page1 = MonoBehaviourSingleton<NDBRTTService>.I.PrepareOffscreenTexture(m_texture_page1);

        // render new page to texture
        RenderPageToTexture(m_active_page, m_texture_page0);
        // The outgoing page goes to texture 0 and the incoming page to texture 1. Both are
        // rendered before either page is deactivated.
        RenderPageToTexture(p_new_page, m_texture_page1);

        // Only the outgoing page is moved here, because SwitchToPage already hid the incoming page
        // before starting this coroutine.
        SetPageLayer(m_active_page, NDBRTTService.Layer_Invisible);

        // disable all pages
        m_active_page.PageRoot.SetActive(false);
        p_new_page.PageRoot.SetActive(false);

        // place changer view into camera view 
        Camera cam = Camera.main;
        // Puts the changer 10 units short of the far clip distance along world z; for example, a
        // far clip of 1000 places it at camera z + 990.
        Changer.transform.position = cam.transform.position + new Vector3(0, 0, cam.farClipPlane - 10.0f);
        Changer.SetActiveRecursively(true);

        INDBPagesChanger changerInterface = Utils.CastAnyComponent<INDBPagesChanger>(Changer);

        if (changerInterface != null)
        {
            Texture t0 = m_texture_page0;
            Texture t1 = m_texture_page1;
            
            if (p_changing_direction == PageChangingDirection.PrevPage)
            {   // if moving for previous page, we need to revert switching order
                // For a backward turn the changer receives the new page's texture first and the
                // old page's second.
                t0 = m_texture_page1; 
                t1 = m_texture_page0;
            }
            
            // The finger-driven progress callback is passed only for turns started by a slide;
            // turns started by events get null.
            Func<float> control_callback = p_control_switching ? ControlPageSwitching : (Func<float>)null;

            changerInterface.StartPageChanging(t0, t1, p_changing_direction, control_callback, 
                (PageChangingResult result) =>
                {
                    /*
                     * When finish Changer execute this delegate to perform required switching actions
                     */

                    Changer.SetActiveRecursively(false);
                    m_page_changing_in_progress = false;

                    if (result == PageChangingResult.IsChanged)
                    {   // if page switched - we need perform few actions:
                        // The index is set only on IsChanged, so a cancelled turn keeps the old
                        // index.
                        m_active_page_index = p_new_page_index;

                        // send notification before page will be destroyed
                        try
                        {   // call it within try instruction just for case if now one interested to process it !!!
                            // The notification runs inside try without catch. If it throws,
                            // finally still releases the old page and activates the new one, and
                            // the exception then continues upward.
                            NotifyBeforePageDestoyed(m_active_page);
                        }
                        finally
                        {
                            // release prev page - first
                            m_pages_manager.ReleasePage(m_active_page);

                            // initialize new page
                            m_active_page = p_new_page;
                            // The new page was put on the invisible layer in SwitchToPage; this
                            // gives its objects their own layers back.
                            SetPageLayer(m_active_page, NDBRTTService.Layer_Visible);
                            m_active_page.PageRoot.SetActive(true);

                            // send notification after page succesfully initialize and activated
                            NotifyStarted(m_active_page);
                        }
                    }
                    else
                    {   // otherwise release new page
                        // On a cancelled turn the old page gets its layers back and stays the
                        // active page, and the acquired new page is released.
                        SetPageLayer(m_active_page, NDBRTTService.Layer_Visible);
                        m_pages_manager.ReleasePage(p_new_page);
                    }

                    // Reactivates whichever page is active now. After a cancelled turn this is the
                    // old page, which was deactivated earlier in this coroutine.
                    m_active_page.PageRoot.SetActive(true);
                });
        }
        else
        {
            Logs.LogE("Changer '{0}' isn't provided INDBPagesChanger interface", Changer);
        }
    }

    private void NotifyStarted(NDBPage p_page)
    {
        // Uses m_active_page; each caller assigns the page to it before calling.
        GameUtils.SendPageUnityMessage(m_active_page, "OnPageStarted");
    }

    void NotifyBeforePageDestoyed(NDBPage p_page)
    {
        try
        {
            // An EventNotHandled from this send is swallowed, so the page's components below are
            // still notified.
            MonoBehaviourWrappedSingleton<Events>.Self.Send("NDBook.Sound.StopDictor");
        }
        catch (EventNotHandled)
        { }

        GameUtils.ForEachComponent<MonoBehaviour>(p_page.PageRoot, (MonoBehaviour o) =>
        {
            // Each MonoBehaviour under the page root is passed to TryInvokeDynamic_Method with the
            // name OnPageStoped.
            ReflectionHelper.TryInvokeDynamic_Method(o, "OnPageStoped");
        });
    }

    private float ControlPageSwitching()
    {
        var td = MonoBehaviourSingleton<TouchDevice>.I;
        // Returns -1 when there is no touch device or no touch is down.
        if (td == null || td.TouchCount == 0) return -1.0f;

        TouchState ts = td.TouchesArray[0];

        // Otherwise progress is the first touch's distance from the right edge as a share of
        // screen width. On a 1200-pixel screen, a touch at x 300 gives 1 - 0.25 = 0.75.
        float t = ts.Position.x / Screen.width;

        return 1.0f - t;
    }

    IEnumerator SwitchToPage(int p_index, bool p_control_process)
    {
        Inv.Ensure(p_index >= 0 && p_index < m_pages_manager.PagesCount, 
                    "Incorrect page index '{0}'", p_index);

        // Set before the page loads, so that turns asked for meanwhile are dropped.
        m_page_changing_in_progress = true;

        // The direction comes from comparing with the current index; on the first load, -1 makes
        // it forward.
        bool isNextPage = p_index > m_active_page_index;
        NDBPage newPage = null;

        // wait one frame before start Page-Loading coroutine - to process already issued actions from prev-page
        yield return new WaitForEndOfFrame();

        yield return StartCoroutine
        (
            m_pages_manager.AcquirePageRoutine(p_index, (NDBPage acquiredPage) =>
            {
                // The manager's routine delivers the page through this callback; newPage stays
                // null if it never calls back.
                newPage = acquiredPage;
            }) 
        );

        // DoPageSwitching keeps the flag until the turn ends; the first page and a page that could
        // not be acquired clear it here.
        m_page_changing_in_progress = newPage != null && m_active_page != null;

        if (m_active_page != null)
        {
            // The incoming page is hidden first. DoPageSwitching runs as its own coroutine, so
            // this one goes on to update the page controller without waiting for the turn to end.
            SetPageLayer(newPage, NDBRTTService.Layer_Invisible);
            StartCoroutine(DoPageSwitching(p_index, newPage, isNextPage ? PageChangingDirection.NextPage : PageChangingDirection.PrevPage, p_control_process));
        }
        else
        {
            // For the first page there is no changer animation; the page is shown and started at
            // once.
            m_active_page = newPage;
            SetPageLayer(m_active_page, NDBRTTService.Layer_Visible);

            NotifyStarted(m_active_page);
        }

        // update page controller
        INDBPageController pageController = Utils.CastAnyComponent<INDBPageController>(newPage.PageInstance);

        // The incoming page's controller gets its buttons set by bounds before the turn ends. With
        // 5 pages, page 0 has prev off and next on, and page 4 has next off.
        pageController.SetPrevPageEnabled(p_index > 0);
        pageController.SetNextPageEnabled(p_index < m_pages_manager.PagesCount - 1);
    }

    #endregion

    #region Index implementation

    IEnumerator SwitchToIndex()
    {
        m_can_switch_index = false;

        yield return new WaitForEndOfFrame();

        BookIndex.SetActiveRecursively(true);

        var cam = Camera.main;

        // place changer view into camera view 
        Vector3 camPos = cam.transform.position;
        // The index starts one full view height above the camera (twice the orthographic
        // half-height) and 5 units further along z. It then moves to x 0 at the camera's height.
        Vector3 initialIndexPos = camPos + new Vector3(0, cam.orthographicSize * 2, 5);
        Vector3 targetPosition = new Vector3(0, camPos.y, initialIndexPos.z);

        BookIndex.transform.position = initialIndexPos;

        bool done = false;
        do
        {
            yield return null;

            Vector3 indexPos = BookIndex.transform.position;

            // Moves 800 units per second scaled by frame time; the loop ends once LinearStep
            // reports the target reached.
            done = MotionHelper.LinearStep(ref indexPos, targetPosition, 800.0f * Time.deltaTime);

            BookIndex.transform.position = indexPos;
        }
        while (!done);

        // The page is deactivated only once the index has arrived, and DoBackToBookFromIndex
        // reactivates it before the index leaves.
        m_active_page.PageRoot.SetActive(false);
        m_can_switch_index = true;

        m_index_is_active = true; 
    }

    IEnumerator DoBackToBookFromIndex()
    {
        m_can_switch_index = false;
        m_index_is_active = false;

        m_active_page.PageRoot.SetActive(true);

        yield return new WaitForEndOfFrame();

        var cam = Camera.main;
        // The target is one view height above the camera, the height the index started from,
        // keeping its current z.
        Vector3 targetPosition = new Vector3(0, cam.transform.position.y + cam.orthographicSize * 2, BookIndex.transform.position.z);
        
        bool done = false;
        do
        {
            yield return null;

            Vector3 indexPos = BookIndex.transform.position;

            done = MotionHelper.LinearStep(ref indexPos, targetPosition, 800.0f * Time.deltaTime);

            BookIndex.transform.position = indexPos;
        }
        while (!done);
        
        BookIndex.SetActiveRecursively(false);
        m_can_switch_index = true;
    }

    IEnumerator SwitchToPageFromIndex(int p_index)
    {

        NDBPage newPage = null;

        // Picking the page that is already shown skips loading and only slides the index away.
        if (m_active_page_index == p_index)
        {   // if the page already activated - do nothing
            newPage = m_active_page;
        }
        else
        {
            // Unlike a normal turn, this path notifies the old page first and releases it only
            // after the new page is acquired. There is no changer animation and no progress flag.
            NotifyBeforePageDestoyed(m_active_page);

            yield return StartCoroutine
            (
                m_pages_manager.AcquirePageRoutine(p_index, (NDBPage acquiredPage) =>
                {
                    newPage = acquiredPage;
                })
            );

            m_pages_manager.ReleasePage(m_active_page);
            m_active_page = newPage;
            SetPageLayer(m_active_page, NDBRTTService.Layer_Visible);
            
            NotifyStarted(m_active_page);

            m_active_page_index = p_index;
        }

        // The index slides out in both cases.
        Index_BackToBook();
    }

    [EventHandler(EventName = "NDBook.Game.IndexShow")]
    private void ShowBookIndex()
    {
        // Without a BookIndex, the show request is ignored.
        if (BookIndex != null)
        {
            StartCoroutine(SwitchToIndex());
        }
    }

    [EventHandler(EventName = "NDBook.Game.IndexBackToBook")]
    private void Index_BackToBook()
    {
        StartCoroutine(DoBackToBookFromIndex());
    }

    [EventHandler(EventName = "NDBook.Game.IndexPageSelected")]
    private void Index_PageSelected(int p_page_no)
    {
        StartCoroutine(SwitchToPageFromIndex(p_page_no));
    }

    #endregion

    #region Event handlers

    [EventHandler(EventName = "NDBook.Game.NextPage")]
    private void NextPage()
    {
        NextPageImpl(false);    
    }

    [EventHandler(EventName = "NDBook.Game.PrevPage")]
    private void PrevPage()
    {
        PrevPageImpl(false);
    }

    [EventHandler(EventName = "NDBook.Game.SwitchToPage")]
    private void OnSwitchToPage(int p_page_index)
    {
        if (m_active_page_index != p_page_index && !m_page_changing_in_progress)
        {
            // Skips the request when the page is already active or while another turn is in
            // progress.
            StartCoroutine(SwitchToPage(p_page_index, false));
        }
    }

    [EventHandler(EventName = "NDBook.Game.GetCurrentPageNo")]
    private int OnGetCurrentPageNo()
    {
        // Returns -1 until the first page has loaded.
        return m_active_page_index;
    }

    [EventHandler(EventName = "NDBook.Game.GetTotalPagesCount")]
    private int OnGetTotalPagesCount()
    {
        return m_pages_manager.PagesCount;
    }

    private void NextPageImpl(bool p_control_process)
    {
        if (m_pages_manager == null)
        {
            Logs.LogW("Attempt to work with not initialized book '{0}' !", gameObject);
            return;
        }

        // New turns are dropped while one loads or animates, so the active page is never released
        // twice.
        if (m_page_changing_in_progress) return;

        // A next request on the last page does nothing; PrevPageImpl likewise stops at page 0.
        if (m_active_page_index < m_pages_manager.PagesCount - 1)
        {
            StartCoroutine(SwitchToPage(m_active_page_index + 1, p_control_process));   
        }
    }

    private void PrevPageImpl(bool p_control_process)
    {
        if (m_pages_manager == null)
        {
            Logs.LogW("Attempt to work with not initialized book '{0}' !", gameObject);
            return;
        }

        if (m_page_changing_in_progress) return;

        if (m_active_page_index > 0)
        {
            StartCoroutine(SwitchToPage(m_active_page_index - 1, p_control_process));   
        }
    }

    [EventHandler(EventName = "NDBook.Book.EnablePageSwitchBySlide")]
    private void EnablePageSwitchBySlide(bool p_enable)
    {
        m_page_switching_by_slide_enabled = p_enable;    
    }

    [EventHandler(EventName = "NDBook.Book.PageSwitchBySlideIsEnabled")]
    private bool PageSwitchBySlideIsEnabled()
    {
        return m_page_switching_by_slide_enabled;
    }

    #endregion

    [EventHandler(EventName = "NDBook.Stroke.Sliding")]
    private void StrokeSliding(NDBStrokeProcessor.Stroke_SlidingInfo p_sliding)
    {
        if ( ! m_page_switching_by_slide_enabled )
        {   // if disabled - ignore
            return;
        }

        Vector2 delta = p_sliding.End - p_sliding.Start;

        Vector2 horizontalDir = delta.x > 0 ? new Vector2(1, 0) : new Vector2(-1, 0);
        // The cosine between the stroke and the horizontal direction it leans toward. Above 0.7
        // means within about 45 degrees of horizontal.
        float cosAngle = Vector2.Dot(horizontalDir, delta.normalized);

        if (cosAngle > 0.7f)
        {
            // A right-to-left stroke turns forward and must start in the right band, while a
            // left-to-right stroke turns back and must start in the left band. On a 1200-pixel
            // screen, forward needs a start x above 800 and back needs one below 400.
            bool next = delta.x < 0;
            int threshold = PageRollThreshold;

            bool suitableStart = true;
            Vector2 start = p_sliding.Start;

            if ( next ) suitableStart = start.x > Screen.width - threshold;
            else        suitableStart = start.x < threshold; 

            if ( suitableStart )
            {
                // The stroke is stopped before the turn starts, and the turn is driven by the
                // finger through ControlPageSwitching.
                MonoBehaviourWrappedSingleton<Events>.Self.Send("NDBook.Stroke.Stop");

                if ( next )     NextPageImpl(true);
                else            PrevPageImpl(true);
            }
        }
    }

    [EventHandler(EventName = "NDBook.Game.IndexIsActive")]
    private bool IndexIsActive()
    {
        return m_index_is_active;
    }

    void OnGUI()
    {
        if ( ! DebugDraw ) return;

        int width = PageRollThreshold;

        // The two boxes show the left and right bands where a slide can start a turn.
        GUI.Box(new Rect(0, 0, width, Screen.height), string.Empty);
        GUI.Box(new Rect(Screen.width - width, 0, Screen.width, Screen.height), string.Empty);
    }

    private void UpdateSysInput()
    {
        // Menu toggles the index, but only while no index slide is running.
        if ( Input.GetKeyDown(KeyCode.Menu) && m_can_switch_index )
        {
            if ( m_index_is_active )
            {
                MonoBehaviourWrappedSingleton<Events>.Self.Send("NDBook.Game.IndexBackToBook");
            }
            else
            {
                MonoBehaviourWrappedSingleton<Events>.Self.Send("NDBook.Game.IndexShow");
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Logs.Log("Application Closed - user pressed back");
            // Escape quits the application at once, whatever state the book is in.
            Application.Quit();
        }
    }

    void Update()
    {
        UpdateSysInput();
    }
}

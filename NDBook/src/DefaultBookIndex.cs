/*
 * Drives an index screen whose pages are the children of PageBlocks, shown one block at a time by
 * panning PageBlocks. NextBlock and PrevBlock pick a neighbouring block, and SwitchToBlock starts
 * a coroutine that slides PageBlocks there. The prev and next renderers are hidden while it moves
 * and are shown again by RefreshButtons once it arrives. While enabled, it forwards page requests
 * from index elements as a selection, but only when the index is active and no pan is running.
 * Button positions follow the scene's DefaultPageController every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Manages objects which calculate for'buttonsreaches'
public class DefaultBookIndex : MonoBehaviour {
    [Serializable]
    public class Region {
        public Vector2 LeftTop = new Vector2( -100, 100);
        public Vector2 RightBottom = new Vector2( 100, -100 );
    }

    public Region IconsRegion;      // Defines an icons region within world space

    public bool IsTemplate = true;
    
    public GameObject PageBlocks;       // Parent object which contains index pages of destinated blocks
    public Vector2 PageNumberRelativeOffset = new Vector2( 0.1f, 0.1f );
    
    public GameObject ButtonPrev;
    public GameObject ButtonNext;
    public GameObject ButtonBackToBook;

    //  Buttons prev/next Y-position
    public float ButtonsYPosition;
    //  BackToBook button behind near plane Z position
    [HideInInspector]
    public float IndexContentZ;
    

    /// <summary>
    /// Starts at 0 and changes only in SwitchToBlock; NextBlock and PrevBlock keep it between 0 and
    /// the child count minus 1.
    /// </summary>
    int m_block_index;              // Current block (or normil page) index 
    List<Vector3> m_blocks_offsets = new List<Vector3>();       // List blocks position for faster access
    
	// Cached subscriber
    IEventSubscriber m_subscriber;
    
	// Target offset for index blocks panning
	private Vector3 m_target_offset;
	
	// Switching is allowed
	private bool m_switchingIsAllowed = true;
	

#region MonoBehaviour
    void Awake() {
        if( PageBlocks == null ) {
            Logs.LogW( "Book's index itn't initialized !" );
            return;
        }

        // Cache blocks transforms
        for( int i = 0; i < PageBlocks.transform.GetChildCount(); ++i ) {
            m_blocks_offsets.Add( PageBlocks.transform.GetChild( i ).localPosition );
        }
    }

    // Use this for initialization
    void OnEnable() {
        // Subscribing here and unsubscribing in OnDisable ties the handler to the enabled state,
        // so each enable adds one subscription and each disable removes it.
        m_subscriber = MonoBehaviourWrappedSingleton<Events>.Self.Subscribe<int>( "NDBook.Game.AttemptToSwitchPageFromIndex", ( p_param ) => {
            AttemptToSwitchPage( p_param );
        } );
    }

    void OnDisable() {
        if( m_subscriber != null ) {
            m_subscriber.Unsubscribe();
            m_subscriber = null;
        }
    }
#endregion

#region Internals
    void AttemptToSwitchPage( int p_page_index ) {
        bool isActive = MonoBehaviourWrappedSingleton<Events>.Self.SendR<bool>( "NDBook.Game.IndexIsActive" );

        // Requests that arrive while the index is hidden or while ProcessOffset is panning are
        // dropped, not queued.
        if( isActive && m_switchingIsAllowed ) {
            MonoBehaviourWrappedSingleton<Events>.Self.Send<int>( "NDBook.Game.IndexPageSelected", p_page_index );
        }
    }

    /// <summary>
    /// Moves PageBlocks toward p_target at 800 units per second, one step per frame, so a 1024-unit
    /// pan lasts about 1.28 s. Page selection stays blocked until the final RefreshButtons has run.
    /// </summary>
    IEnumerator ProcessOffset( Vector3 p_target ) {
        m_switchingIsAllowed = false;

        const float SPEED = 800;

        bool done = false;
        do {
            var pos = PageBlocks.transform.localPosition;
            done = MotionHelper.LinearStep( ref pos, p_target, SPEED * Time.deltaTime );
            PageBlocks.transform.localPosition = pos;
            yield return null;
        } while( !done );

        RefreshButtons();

        m_switchingIsAllowed = true;
    }
#endregion

    void RefreshButtons() {
        if( PageBlocks != null ) {
            var block_count = PageBlocks.transform.GetChildCount();

            // With three blocks, index 0 shows only Next, index 2 shows only Prev, and index 1
            // shows both.
            ButtonPrev.GetComponent<Renderer>().enabled = m_block_index > 0;
            ButtonNext.GetComponent<Renderer>().enabled = m_block_index < block_count - 1;
        }
    }

    /// <summary>
    /// Prev and next take the page controller buttons' world x as their local x, use
    /// ButtonsYPosition as y and keep their own z. The back button goes 2 units below the bottom of
    /// the main camera's view, for example y = -386 at orthographic size 384.
    /// </summary>
    public void SetupButtonsRelativePage( DefaultPageController p_page ) {
        if( p_page.PrevButton != null && p_page.NextButton != null ) {
            ButtonPrev.transform.localPosition = new Vector3( p_page.PrevButton.transform.position.x, ButtonsYPosition, 
                ButtonPrev.transform.localPosition.z );
            ButtonNext.transform.localPosition = new Vector3( p_page.NextButton.transform.position.x, ButtonsYPosition, 
                ButtonNext.transform.localPosition.z );
        }

        var camera = Camera.main;
		ButtonBackToBook.transform.localPosition = new Vector3( p_page.IndexButton.transform.position.x, 
            -camera.orthographicSize - 2, ButtonBackToBook.transform.localPosition.z );
    }

    IEnumerator Start() {
        // The first RefreshButtons and the first button placement wait until the end of the first
        // frame.
        yield return new WaitForEndOfFrame();

        RefreshButtons();

        var pageController = (DefaultPageController)FindObjectOfType( typeof( DefaultPageController ) );
        if( pageController != null ) {
            SetupButtonsRelativePage( pageController );
        }
    }

    void Update() {
        // The lookup runs every frame, so the buttons keep following the page controller's layout,
        // which that controller also recomputes each frame.
        var pageController = (DefaultPageController)FindObjectOfType( typeof( DefaultPageController ) );
        if( pageController != null ) {
            SetupButtonsRelativePage( pageController );
        }
    }

    //////////////////////////////////////////////////////////////////////////
    ///         ACTIONS
    void SwitchToBlock( int p_index ) {
        m_block_index = p_index;

        // Negating the child's local position brings that child to the origin of PageBlocks'
        // parent, provided PageBlocks is unrotated and unscaled.
        StartCoroutine( ProcessOffset( -PageBlocks.transform.GetChild( m_block_index ).transform.localPosition ) );

        // Hide buttons during panning
        ButtonPrev.GetComponent<Renderer>().enabled = false;
        ButtonNext.GetComponent<Renderer>().enabled = false;
    }

    public void NextBlock() {
        var count = PageBlocks.transform.GetChildCount();
        // Also returns when PageBlocks has no children, because count - 1 is -1 and index 0 is
        // already past it.
        if( m_block_index >= (count - 1) ) {
            return;
        }

        SwitchToBlock( m_block_index + 1 );
    }

    public void PrevBlock() {
        if( m_block_index <= 0 ) {
            return;
        }
        
        SwitchToBlock( m_block_index - 1 );
    }

    /// <summary>
    /// EventNotHandled is swallowed, so with no listener for IndexBackToBook the call does nothing.
    /// </summary>
    public void BackToBook() {
        try {
            MonoBehaviourWrappedSingleton<Events>.Self.Send( "NDBook.Game.IndexBackToBook" );
        }
        catch( EventNotHandled ) { }
    }
    //////////////////////////////////////////////////////////////////////////
}

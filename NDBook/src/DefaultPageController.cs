/*
 * Lays out a page's previous, next and index buttons against the edges of the target screen around
 * the main camera, recomputing the layout on Start and every frame. SetNextPageEnabled and
 * SetPrevPageEnabled hide the renderer when running as a book and otherwise turn the UIButton
 * control off. In index building mode, Start hides every button instead of laying them out. The
 * actions either call the PUBLIC page-switching methods or send the index-show event through a
 * wrapper that ignores missing handlers and logs other exceptions.
 */
using System;
using UIES;
using UnityEngine;

// Prototype of the book cotroller
[RequireComponent( typeof( EventsAutoSubscriber ) )]
public class DefaultPageController : MonoBehaviour, INDBPageController {
    // Controls
    public UIButton PrevButton;
    public UIButton NextButton;
    public UIButton IndexButton;

	// Offsets
	public float ButtonsSideOffset = 10f;
	public float ButtonsBottomOffset = 50f;

    public void RefreshPageLayout() {
        var camera = Camera.main;
        if( camera == null ) {
            return;
        }

        if( null == NDBManager.I ) {
            Logs.LogE("There is no NDBManager component within scene");
            return;
        }

        // Example: a 1024×768 target with the camera at the origin gives minX -512, maxX 512 and
        // minY -384.
        var halfScreenWidth = NDBManager.I.TargetScreenWidth / 2f;
        var halfScreenHeight = NDBManager.I.TargetScreenHeight / 2f;

        var cpos = camera.transform.position;
        var minX = cpos.x - halfScreenWidth;
        var maxX = cpos.x + halfScreenWidth;
        var minY = cpos.y - halfScreenHeight;
        var buttonsOffsetX = ButtonsSideOffset;
        var buttonsOffsetY = ButtonsBottomOffset;

        if ( Application.isPlaying ) {
            // PlayMode
            var screenHalf = Screen.width / 2f;
            // When half the target width exceeds half the screen width in pixels, the edges come
            // from the camera's own view width instead. Orthographic size 384 on an 800×600 screen
            // gives ±512, and ButtonsSideOffset 10 becomes 10 × 512 / 1024 = 5.
            if ( maxX > screenHalf ) {
                var aspect = (float)Screen.width / Screen.height;
                var camHalfWidth = camera.orthographicSize * aspect; 
                maxX = camHalfWidth;
                minX = -camHalfWidth;
                // scale triggers depending on a screen width
                buttonsOffsetX *= camHalfWidth / NDBManager.I.TargetScreenWidth;
            }
            var screenHalfHeight = Screen.height / 2f;
            // minY can only be pushed lower here: on a 1000-pixel-high screen, -minY of 384 is
            // below 500, so minY becomes -500.
            if ( -minY < screenHalfHeight ) {
                minY = -screenHalfHeight;
            }
        }

        if( PrevButton != null && NextButton != null ) {
            // The buttons sit ButtonsBottomOffset below minY, so with the default offset and minY
            // -384 their y is -434.
            var leftButtonPos = new Vector3( minX + buttonsOffsetX, minY - buttonsOffsetY, PrevButton.transform.position.z );
            var rightButtonPos = new Vector3( maxX - buttonsOffsetX, minY - buttonsOffsetY, NextButton.transform.position.z );

            PrevButton.transform.position = leftButtonPos;
            NextButton.transform.position = rightButtonPos;

            // The index button shares the left button's x. Its y is orthographicSize minus its
            // height plus 2, measured from orthographicSize alone rather than from cpos.y.
            IndexButton.transform.position = new Vector3( 
                leftButtonPos.x, 
                camera.orthographicSize - IndexButton.height + 2,
                IndexButton.transform.position.z );
        }
        else {
            var leftButtonPos = new Vector3( minX + buttonsOffsetX, minY - buttonsOffsetY, IndexButton.transform.position.z );

            IndexButton.transform.position = new Vector3( 
                leftButtonPos.x, 
                camera.orthographicSize - IndexButton.height + 2,
                IndexButton.transform.position.z );
        }
    }

    public void SetNextPageEnabled( bool p_enabled ) {
        if( NextButton != null ) {
            // As a book only the renderer is toggled; otherwise only controlIsEnabled is changed.
            if( NDBManager.RunnedAsBook ) {
                NextButton.GetComponent<Renderer>().enabled = p_enabled;
            }
            else {
                NextButton.controlIsEnabled = p_enabled;
            }
        }
    }

    public void SetPrevPageEnabled( bool p_enabled ) {
        if( PrevButton != null ) {
            if( NDBManager.RunnedAsBook ) {
                PrevButton.GetComponent<Renderer>().enabled = p_enabled;
            }
            else {
                PrevButton.controlIsEnabled = p_enabled;
            }
        }
    }
#region MonoBehaviour
    void OnEnable() {
        // We need to be subsribed
        gameObject.GetOrAddcomponent<EventsAutoSubscriber>();
    }

    void Start() {
        // In index building mode no layout happens here, but Update still calls RefreshPageLayout
        // every frame.
        if( !NDBPage.IsIndexBuildingMode ) {
            RefreshPageLayout();
        }
        else
        {
            // Disable all buttons
            if( NextButton != null && PrevButton != null ) {
                NextButton.GetComponent<Renderer>().enabled = false;
                PrevButton.GetComponent<Renderer>().enabled = false;
            }

            if (IndexButton != null)
                IndexButton.GetComponent<Renderer>().enabled = false;
        }
    }

    void Update() {
        RefreshPageLayout();
    }
#endregion

#region Actions
    void ChangeToNextPage() {
        PUBLIC.SwitchToNextPage();
    }

    void ChangeToPrevPage() {
        PUBLIC.SwitchToPreviousPage();
    }

    void SwitchToIndex() {
        SafeEventCall("NDBook.Game.IndexShow");
    }
#endregion

#region Internals
    /// <summary>
    /// An event with no listener is silently ignored; any other exception is logged and not
    /// rethrown.
    /// </summary>
    private void SafeEventCall( string p_event_name ) {
        try { 
            MonoBehaviourWrappedSingleton<Events>.Self.Send( p_event_name );
        } catch( EventNotHandled ) {
        } catch( Exception e ) {
            Logs.LogE( "Catched unhanled exception '{0}'", e );
        }
    }
#endregion
}

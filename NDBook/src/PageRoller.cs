/*
 * Animates a page turn with two textured page meshes. page1 is a DeformablePlane bent through a
 * BezierDeformer and sits 0.1 lower on local z than the flat page2. StartPageChanging sets the
 * textures and direction and starts the roll value at 0 for the next page or 1 for the previous
 * one. It then runs either an automatic roll or a roll that follows a control callback. The
 * controlled roll ends by picking the nearer end, marks the change as not done if that reverses
 * the direction, and hands over to the automatic roll, which reports through the done callback.
 */
using System.Collections;
using UnityEngine;
using System;

[RequireComponent( typeof(EventsAutoSubscriber) )]
public class PageRoller : MonoBehaviour, INDBPagesChanger {
    // Resources
    public Material Page1Material;
    public Material Page2Material;

    public int Width = 10;
    public int Height = 10;

    /// <summary>
    /// Roll value in [0, 1]: 0 leaves page1 flat, and values toward 1 curl it further.
    /// </summary>
    private float m_t = 0;

    // Deformabre pages
    DeformablePlane m_deformed_page_mesh;

    GameObject m_page1;
    GameObject m_page2;

	// Current changing direction
	private PageChangingDirection m_current_changing_direction;
	
	// Callback invoked then content roll changing is done
	private Action<PageChangingResult> m_changing_done_callback;

    private Func<float> m_control_callback;

    private PageChangingResult m_changing_result;

    //  Setup interface data
    //////////////////////////////////////////////////////////////////////////
    public DeformablePlane DeformedPageMesh {
        get {
            return m_deformed_page_mesh;
        }
    }

    void INDBPagesChanger.StartPageChanging( Texture p_page1_tex, Texture p_page2_tex, PageChangingDirection p_changing_direction, Func<float> p_control_callback, Action<PageChangingResult> p_changing_done_callback ) {
        if( p_page1_tex != null ) {
            m_page1.GetComponent<Renderer>().material.mainTexture = p_page1_tex;
        }

        if( p_page2_tex != null ) {
            m_page2.GetComponent<Renderer>().material.mainTexture = p_page2_tex;
        }

		m_current_changing_direction = p_changing_direction;
		m_changing_done_callback = p_changing_done_callback;
        m_control_callback = p_control_callback;
        // The change is assumed to happen; only ProcessControlledRolling can switch this to
        // IsNotChanged.
        m_changing_result = PageChangingResult.IsChanged;

		if( m_current_changing_direction == PageChangingDirection.NextPage ) {
			m_t = 0;
		}
		else {
			m_t = 1;
		}

		// page1 is shaped for the start value before the coroutine's first frame.
		EvaluateRollingAt( m_t );

        if( p_control_callback == null ) {
            StartCoroutine( ProcessRolling() );
        }
        else {
            StartCoroutine( ProcessControlledRolling() );
        }
    }

    /// <summary>
    /// The page meshes are built in Awake, so sizes set here afterwards reach only the curve math
    /// in EvaluateRollingAt and CirclePoint.
    /// </summary>
    void INDBPagesChanger.SetPageSize(int p_width, int p_height) {
        Width = p_width;
        Height = p_height;
    }
//////////////////////////////////////////////////////////////////////////
//  Lifecycle
//////////////////////////////////////////////////////////////////////////
    GameObject PreparePageObject( string p_name, Material p_material, out DeformablePlane p_deformable_plane ) {
        var page_object = new GameObject( p_name, typeof( MeshFilter ), typeof( MeshRenderer ) );
        page_object.transform.parent = transform;

        var deformable_plane = new DeformablePlane();
        // Each page is a 25-segment strip of 52 vertices.
        deformable_plane.Initialize(Width, Height, 25);

        var mesh_filter = page_object.GetComponent<MeshFilter>();
        mesh_filter.mesh = deformable_plane.GetMesh();

        var mesh_renderer = page_object.GetComponent<MeshRenderer>();
        mesh_renderer.material = p_material;

        p_deformable_plane = deformable_plane;

        return page_object;
    }

    public void Awake() {
        if( m_deformed_page_mesh != null ) {
            return;
        }

        // Get camera size
        var cam = Camera.main;
        // The cast applies before the multiply: orthographic size 5.6 gives Height 5 × 2 = 10, and
        // an aspect of 1.78 then gives Width 17.
        Height = (int)cam.orthographicSize * 2;

        var aspect = (float)cam.pixelWidth / (float)cam.pixelHeight;
        Width = (int)(Height * aspect);

        // Prepare deformable pages
        m_page1 = PreparePageObject( "page1", Page1Material, out m_deformed_page_mesh );
        m_page1.transform.localPosition = new Vector3( 0, 0, -0.1f );

        DeformablePlane page2_deform;
        // page2's plane is built but not kept, so page2 is never deformed.
        m_page2 = PreparePageObject( "page2", Page2Material, out page2_deform );
        m_page2.transform.localPosition = new Vector3( 0, 0, 0 );
    }

    void Update() {
        float tex_width = Page1Material.mainTexture.width;
        float tex_height = Page1Material.mainTexture.height;

        // A half-texel offset, for example 0.5/1024 for a 1024-wide texture, taken from
        // Page1Material's texture size and applied to both materials every frame.
        var offset = new Vector2( 0.5f / tex_width, 0.5f / tex_height );
        Page1Material.mainTextureOffset = offset;
        Page2Material.mainTextureOffset = offset;
    }

//////////////////////////////////////////////////////////////////////////
//  Internals
//////////////////////////////////////////////////////////////////////////
    Vector2 CirclePoint( float p_radius, float p_t ) {
        const float cPI2 = Mathf.PI / 2;
        var angle = p_t + cPI2;

        float x_offset = -(float)Width / 2;
        float y_offset = 0;

        // At p_t 0 the angle is π/2, so the point is (radius − Width/2, 0). The four radii in
        // EvaluateRollingAt then spread the control points evenly from -Width/2 to +Width/2,
        // matching the flat page. The y value is halved, so points trace an ellipse.
        return new Vector2( Mathf.Sin( angle ) * p_radius + x_offset, Mathf.Cos(angle ) * p_radius * 0.5f + y_offset );
    }

    private void EvaluateRollingAt(float p_t) {
        var deformer = GetComponent<BezierDeformer>();

        float seg_len = Width / 3f;
        float c2 = seg_len * 2;
        float c3 = seg_len * 3;
        

        const float cPI2 = Mathf.PI / 2;

        // At p_t 1 the base turn is π/2, while P2 and P3 turn 1.2 and 1.5 times as far, so the
        // outer part of the page swings further than the inner part. The curve's y becomes the
        // mesh's z.
        float offset = p_t * cPI2;

        deformer.P0 = CirclePoint( 0, offset );
        deformer.P1 = CirclePoint( seg_len, offset );
        deformer.P2 = CirclePoint( c2, offset * 1.2f );
        deformer.P3 = CirclePoint( c3, offset * 1.5f );
        deformer.ApplyDeformation(m_deformed_page_mesh);
    }

    IEnumerator ProcessRolling() {
        while( true ) {
            // Half of deltaTime per frame means a full roll from 0 to 1 takes about two seconds.
            var dt = Time.deltaTime * 0.5f;

			if( m_current_changing_direction == PageChangingDirection.PrevPage ) {
				dt = -dt;
			}

            m_t += dt;

            if( m_t > 1 ) {
                m_t = 1;
            }
            else if( m_t < 0 ) {
                m_t = 0;
            }

			// Completion is judged after clamping, so the last frame evaluates exactly 0 or 1
			// before the loop ends.
			var chaningIsDone = m_current_changing_direction == PageChangingDirection.PrevPage ? m_t <= 0 : m_t >= 1;

			EvaluateRollingAt( m_t );

			//  Check for current changing direction
			//  and resolve process is done
            if( chaningIsDone ) {
				break;
			}

            yield return null;
        }

        if( m_changing_done_callback != null ) {
            m_changing_done_callback( m_changing_result );
        }
    }

    IEnumerator ProcessControlledRolling() {
        bool changingIsDone = false;

        // A stroke-stop event ends the controlled phase at the next check; the subscription is
        // released after the loop.
        var subscriber = MonoBehaviourWrappedSingleton<Events>.Self.Subscribe( "NDBook.Stroke.Stoped", () => {
            changingIsDone = true;
        } );

        // Starts from the roll's start value, 0 for the next page and 1 for the previous one.
        float prevt = m_t;

        while( true ) {
            var t = m_control_callback();

            // A value outside [0, 1] also ends the phase, and the last valid value is used in its
            // place.
            if( t >= 0f && t <= 1.0f ) {
                EvaluateRollingAt( t );
                prevt = t;
            }
            else {
                t = prevt;
                changingIsDone = true;
            }

            if( changingIsDone ) {
                // Example: a next-page turn released at 0.3 picks PrevPage and marks the result
                // IsNotChanged. ProcessRolling then rolls back from 0.3 to 0 in about 0.6 s.
                var newDirection = t > 0.5f ? PageChangingDirection.NextPage : PageChangingDirection.PrevPage;

                if( m_current_changing_direction != newDirection ) {
                    m_changing_result = PageChangingResult.IsNotChanged;
                }

                m_current_changing_direction = newDirection;
                m_t = t;

                break;
            }

            yield return null;
        }

        subscriber.Unsubscribe();

        // The automatic roll finishes the motion from m_t and then invokes the done callback.
        StartCoroutine( ProcessRolling() );
    }
}

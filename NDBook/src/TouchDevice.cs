/*
 * Collects each frame's pointer input as TouchState snapshots: Unity touches when there are any,
 * otherwise one touch emulated from the left mouse button unless mouse input is disabled. Each
 * Update rebuilds the list and publishes it as a fresh array through Touches and TouchesArray.
 * TouchDeviceDebugDrawer reads that array after rendering and outlines each touch, enlarging and
 * tinting new touches briefly.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchDevice : MonoBehaviourSingleton<TouchDevice>
{
    private Vector2 m_last_moved_mouse_position;
    /// <summary>
    /// Starts empty so that readers see no touches, rather than null, before the first Update.
    /// </summary>
    private TouchState[] m_touches_array = new TouchState[ 0 ];
	private List<TouchState> m_touches = new List<TouchState>();
    private Vector2 m_mouse_position = Vector2.zero;

    public static TouchState[] Touches { get { return MonoBehaviourSingleton<TouchDevice>.Self.TouchesArray; } }

    public int TouchCount { get { return m_touches.Count; } }

    public TouchState[] TouchesArray { get { return m_touches_array; } }

    public bool MouseInputDisabled { get; set; }

    void OnEnable()
    {
        // Drops any snapshot left over from before the component was disabled.
        m_touches_array = new TouchState[ 0 ];
    }

    void Start()
	{
        m_mouse_position = Input.mousePosition;
		m_last_moved_mouse_position = m_mouse_position;
    }

    void Update()
    {
        m_touches.Clear();
        UpdateUnityTouch();
        if (m_touches.Count == 0 && !MouseInputDisabled)
            UpdateMouseTouch();

        // A new array is built each frame, so an array a caller holds is not changed by later
        // frames.
        m_touches_array = m_touches.ToArray();
    }

    private void UpdateUnityTouch()
    {
        if( Input.touchCount == 0 ) return;

        foreach( var t in Input.touches )
        {
            var touch = new TouchState()
            {
                Position = t.position, DeltaPosition = t.deltaPosition,
                Phase = t.phase, TouchId = t.fingerId, 
            };

			m_touches.Add( touch );
        }
    }

	private void UpdateMouseTouch()
	{
        Vector2 mpos = Input.mousePosition;

        var mouse_moved = (mpos - m_mouse_position) != Vector2.zero;

		// Phase is left at the enum default, TouchPhase.Began. Every mouse touch uses id 10000, so
		// it is tracked as one touch across frames.
		if( Input.GetMouseButtonDown( 0 ) )
        {
            var tstate = new TouchState()
            {
                Position = mpos, DeltaPosition = Vector2.zero, TouchId = 10000 
            };
            m_touches.Add( tstate );
        }
        else if( Input.GetMouseButtonUp( 0 ) )
        {
            var tstate = new TouchState()
            {
                Position = mpos, DeltaPosition = Vector2.zero, TouchId = 10000,
                Phase = TouchPhase.Ended
            };
            m_touches.Add( tstate );
        }
        else if( Input.GetMouseButton( 0 ) )
        {
            var tstate = new TouchState()
            {
                Position = mpos, TouchId = 10000
            };
            // Delta is measured from the last position where the pointer moved, so moving from
            // (100,50) to (110,48) gives (10,-2).
            if( mouse_moved == true )
            {
                tstate.Phase = TouchPhase.Moved;
                tstate.DeltaPosition = mpos - m_last_moved_mouse_position;
            }
            else
            {
                tstate.Phase = TouchPhase.Stationary;
                tstate.DeltaPosition = Vector2.zero;
            }

            m_touches.Add( tstate );
        }

        // Updated even when no button is held, so the next press measures its delta from the
        // current pointer position.
        if( mouse_moved == true )
            m_last_moved_mouse_position = mpos;
        m_mouse_position = mpos;
	}
}

public class TouchDeviceDebugDrawer : MonoBehaviour
{
    private class TTEntry
    {
        public int TouchId;
        public float Time;
    }

    private Material m_mtl;

    public bool DebugDrawEnabled = true;
    public float TouchVisTime = 0.085f;

    private List<TTEntry> m_touches_time = new List<TTEntry>();

    void Awake()
    {
        m_mtl = new Material( Shader.Find( "Shaders/AlphaBlendedColor" ) );
    }

    void Update()
    {
        var dt = Time.deltaTime;
        // Counts each highlight down by the frame time and removes those that have run out.
        m_touches_time.RemoveAll(e =>
        {
            e.Time -= dt;
            return e.Time <= 0;
        });
    }

    /// <summary>
    /// Unity calls this after a camera renders, so the component must sit on a camera.
    /// LoadPixelMatrix lets the screen-pixel touch positions serve directly as vertex coordinates.
    /// </summary>
    void OnPostRender()
    {
        if (DebugDrawEnabled == false || TouchDevice.Is == false)
            return;

        var td = TouchDevice.Self;

        m_mtl.SetPass( 0 );
        
        GL.PushMatrix();
        GL.LoadPixelMatrix();
        {
            foreach (var touch in td.TouchesArray)
            {
                var ttentry = m_touches_time.Find(e => e.TouchId == touch.TouchId);
                // A highlight starts only for a new touch that has none running yet.
                if(touch.Phase == TouchPhase.Began && ttentry == null)
                    m_touches_time.Add(new TTEntry() { TouchId = touch.TouchId, Time = TouchVisTime });

                var clr = Color.red;
                var size = 60f;

                ttentry = m_touches_time.Find(e => e.TouchId == touch.TouchId);
                if( ttentry != null )
                {
                    // vt falls from 1 to 0. With TouchVisTime 0.085 and 0.0425 left, vt is 0.5,
                    // the colour is orange and the size is 80 instead of 60.
                    var vt = ttentry.Time / TouchVisTime;
                    clr.g = vt;
                    size += vt * 40;
                }

                DrawMarker( clr, touch.Position, size, size );
                DrawMarker( Color.green, touch.Position, size+10, size+10 );

                var sz = size;
                GL.Begin(GL.LINES);
				GL.Color(clr);
                GL.Vertex3(touch.Position.x - sz, touch.Position.y, 0);
                GL.Vertex3(touch.Position.x + sz, touch.Position.y, 0);
                GL.Vertex3(touch.Position.x, touch.Position.y + sz, 0);
                GL.Vertex3(touch.Position.x, touch.Position.y - sz, 0);
                GL.End();
            }
        }
        GL.PopMatrix();
    }

    /// <summary>
    /// Draws the outline of a w by h rectangle centred on p as four line segments.
    /// </summary>
    public static void DrawMarker( Color c, Vector2 p, float w, float h )
    {
        var x1 = p.x - w / 2;
        var y1 = p.y - h / 2;
        var x2 = p.x + w / 2;
        var y2 = p.y + h / 2;

        GL.Begin( GL.LINES );
		GL.Color( c );

        GL.Vertex3( x2, y2, 0 );
        GL.Vertex3( x1, y2, 0 );

        GL.Vertex3( x1, y2, 0 );
        GL.Vertex3( x1, y1, 0 );
        
        GL.Vertex3( x1, y1, 0 );
        GL.Vertex3( x2, y1, 0 );
        
        GL.Vertex3( x2, y1, 0 );
        GL.Vertex3( x2, y2, 0 );
        
        GL.End();
    }
}

public class TouchState
{
    public int TouchId;
    public Vector2 Position;
    public Vector2 DeltaPosition;
    public TouchPhase Phase;
}

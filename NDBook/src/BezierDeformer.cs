using UnityEngine;

public class BezierDeformer : MonoBehaviour {
    // Curve control points
    public Vector2 P0;
    public Vector2 P1;
    public Vector2 P2;
    public Vector2 P3;
    
	// Initializes initial control points
    public void InitializeControlPoints( float p_length, float p_start_offset ) {
        const float HEIGHT_OFFSET = 0;

        // Spreads the four points evenly along the x axis, e.g. length 9 from 0 gives x at 0, 3,
        // 6, 9, all at height 0.
        var segment_len = p_length / 3;

        P0 = new Vector2( p_start_offset, HEIGHT_OFFSET );
        P1 = new Vector2( p_start_offset + segment_len, HEIGHT_OFFSET );
        P2 = new Vector2( p_start_offset + segment_len * 2, HEIGHT_OFFSET );
        P3 = new Vector2( p_start_offset + segment_len * 3, HEIGHT_OFFSET );
    }

    // Sets a new control points values
    public void SetControlPoints( Vector2 p_p0, Vector2 p_p1, Vector2 p_p2, Vector2 p_p3 ) {
        P0 = p_p0;
        P1 = p_p1;
        P2 = p_p2;
        P3 = p_p3;
    }

    // Applies a deformation of deformable plane
    public void ApplyDeformation( DeformablePlane p_mesh ) {
        p_mesh.ApplyXZPlaneDeformation( ( float p_t ) => {
            // Bezier.Cubic takes the end point third and the second inner point last, so the
            // curve ends at P3 with P2 as its second inner control point.
            return Bezier.Cubic( P0, P1, P3, P2, p_t );
        } );
    }
}

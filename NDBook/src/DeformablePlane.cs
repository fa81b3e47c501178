/*
 * Builds a flat strip mesh of columns, each made of a top and a bottom vertex, and bends it by
 * moving every column in the XZ plane along a curve function while keeping its height. Initialize
 * creates the mesh once and fills in the rest positions, UVs and triangles.
 * ApplyXZPlaneDeformation then writes deformed copies of those positions into the same mesh, so it
 * needs Initialize to have run first.
 */
using UnityEngine;
using System;

public class DeformablePlane {
    Vector3[] m_postions;
    Vector3[] m_deformed_pos;
 
    Mesh m_mesh;

    public void Initialize( float p_width, float p_height, int p_segments_count ) {
        // A second call is ignored, even with a different size.
        if( m_mesh != null ) {
            return;
        }

        m_mesh = new Mesh();

        GenerateInternalData( p_width, p_height, p_segments_count );
    }

    public Mesh GetMesh() {
        return m_mesh.NotNull();
    }

    public void ApplyXZPlaneDeformation(Func<float, Vector2> p_func) {
        if( m_deformed_pos == null ) {
            m_deformed_pos = new Vector3[ m_postions.Length ];
        }

        // len is the number of column steps. For example, 25 segments give 52 vertices, len 25 and
        // delta 0.04, so the 26 columns are sampled at t = 0, 0.04, … up to about 1.
        var len = m_postions.Length / 2 - 1;

        float t = 0f;

        float delta = 1f / len;

        for( int i = 0; i <= len; i++ ) {
            var v = p_func( t );
            t += delta;

            int index = i * 2;
            m_deformed_pos[ index ] = new Vector3( v.x, m_postions[ index ].y, v.y );
            m_deformed_pos[ index + 1 ] = new Vector3( v.x, m_postions[ index + 1 ].y, v.y );
        }

        // Update mesh
        m_mesh.vertices = m_deformed_pos;
        m_mesh.RecalculateBounds();
    }

    private void GenerateInternalData( float p_width, float p_height, int p_segments_count ) {
        // Calculate vertices with equal spacing
        int vertCount = ( p_segments_count + 1 ) * 2;
        m_postions = new Vector3[ vertCount ];

        // Texture coordinates
        var uvs = new Vector2[ vertCount ];

        float halfHeight = p_height / 2;
        float halfWidth = p_width / 2;

        // Columns run from -width/2 to +width/2. With width 10 and 5 segments they sit at x = -5,
        // -3, … 5, and U goes 0, 0.2, … 1.
        float spacing = p_width / p_segments_count;

        float x = -halfWidth;


        // UV increment
        float uv_delta = 1f / p_segments_count;

        // UV increment
        float uv_x = 0f;

        // Generate vertices for plane page        
        for( int i = 0; i <= p_segments_count; i++ ) {
            m_postions[ i * 2 ] = new Vector3( x, halfHeight, 0 );
            m_postions[ i * 2 + 1] = new Vector3( x, -halfHeight, 0 );
            x += spacing;

            uvs[ i * 2 ] = new Vector2( uv_x, 1 );
            uvs[ i * 2 + 1 ] = new Vector2( uv_x, 0 );
            uv_x += uv_delta;
        }

        // Calculate internal form
        int faces_count = p_segments_count;
        int[] triangles = new int[ faces_count * 6 ];

        // Even indices are top vertices and odd ones bottom, so segment i forms triangles (2i,
        // 2i+2, 2i+1) and (2i+1, 2i+2, 2i+3).
        int[] base_face = { 0, 2, 1, 1, 2, 3 };

        for( int i = 0; i < faces_count; i++ ) {
            int prim_start = i * 6;

            for( int j = 0; j < base_face.Length; j++ ) {
                triangles[ prim_start + j ] = base_face[ j ] + i * 2;
            }
        }

        // Update mesh data
        m_mesh.Clear();
        m_mesh.vertices = m_postions;
        m_mesh.uv = uvs;
        m_mesh.triangles = triangles;
        m_mesh.RecalculateBounds();
    }
}

/*
 * After each camera render, in edit mode too, draws two GL line segments from the origin, one out
 * to x 150 and one to x -150.
 */
using UnityEngine;


[ExecuteInEditMode]
public class TestPageDrawer : MonoBehaviour
{
    private Material mat;

    /// <summary>
    /// Called after camera finishes rendering the scene.
    /// </summary>
    void OnPostRender()
    {
        if (mat == null)
        {
            // Built once from inline shader source that writes only the alpha channel, always
            // passes the depth test and turns off culling and depth writes.
            mat = new Material("Shader \"Hidden/SetAlpha\" {SubShader {    Pass {        ZTest Always Cull Off ZWrite Off        ColorMask A        Color (1,1,1,1)    }}}");
        }
        mat.SetPass(0);

        GL.Begin(GL.LINES);
        GL.Color(new Color(1, 1, 1, 0.5f));
        GL.Vertex3(0, 0, 0);
        GL.Vertex3(150, 0, 0);
        GL.Vertex3(0, 0, 0);
        GL.Vertex3(-150, 0, 0);
        GL.End();

    }
}

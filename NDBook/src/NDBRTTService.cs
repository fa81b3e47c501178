/*
 * Singleton that renders one object hierarchy into a texture through a hidden helper camera. The
 * helper copies the main camera once and culls everything but the OffscreenRender layer.
 * RenderObjectToTexture moves the object onto that layer, renders, and restores each object's own
 * layer. Start removes the offscreen and invisible layers from the main camera, so only the helper
 * draws them.
 */
using System.Collections.Generic;
using UnityEngine;

public class NDBRTTService : MonoBehaviourSingleton<NDBRTTService>
{
    public static int Layer_OffscreenRender { get { return LayerMask.NameToLayer("OffscreenRender"); } }

    public static int Layer_Visible { get{ return LayerMask.NameToLayer("Default"); } }

    public static int Layer_Invisible { get { return LayerMask.NameToLayer("Invisible"); } }

    /// <summary>
    /// Layer 8 gives mask 256. An undefined layer name makes NameToLayer return -1, and C# masks
    /// that shift count to 31.
    /// </summary>
    static int LayerBits(int p_layer)
    {
        return 1 << p_layer;
    }


    public static void SetLayer(GameObject p_object, int p_layer)
    {
        Utils.ProcessTransformHierarchy(p_object.transform, o =>
        {
            o.layer = p_layer;
        });
    }

    public Texture PrepareOffscreenTexture(Texture p_texture)
    {
        return PrepareRenderableTexture(GetOffscreenRenderCamera(), p_texture);
    }

    /// <summary>
    /// The given texture is kept when it matches the camera's pixel size. Otherwise it is released
    /// with ReleaseTemporary, so it must come from GetTemporary, and a new texture with 16-bit
    /// depth and point filtering replaces it. Callers must keep the returned value.
    /// </summary>
    static Texture PrepareRenderableTexture(Camera p_camera, Texture p_texture)
    {
        int width = (int)p_camera.pixelWidth;
        int height = (int)p_camera.pixelHeight;
        Texture result = p_texture;

        if (result == null || result.width != width || result.height != height)
        {
            if (result != null)
            {
                RenderTexture.ReleaseTemporary((RenderTexture)result);
            }
            result = RenderTexture.GetTemporary(width, height, 16);
            result.filterMode = FilterMode.Point;
        }

        return result;
    }

    /// <summary>
    /// Render p_go object to the p_target_texture
    /// </summary>
    public void RenderObjectToTexture(GameObject p_go, Texture p_target_texture)
    {
        // Each object's own layer is recorded, so children on other layers than the root get
        // theirs back.
        var old_layers = new Dictionary<GameObject, int>();
        Utils.ProcessTransformHierarchy(p_go.transform, o => old_layers[o] = o.layer);
        SetLayer(p_go, Layer_OffscreenRender);

        Camera offscreen_cam = GetOffscreenRenderCamera();

        offscreen_cam.targetTexture = (RenderTexture)p_target_texture;
        // Render draws this one frame on demand even though the helper object is inactive.
        offscreen_cam.Render();

        foreach (var old_layer in old_layers)
        {
            old_layer.Key.layer = old_layer.Value;
        }
    }

    GameObject m_camera_helper;

    Camera GetOffscreenRenderCamera()
    {
        Camera main_camera = Camera.main;

        if (m_camera_helper == null)
        {
            // Built once on first use, which needs Camera.main; later changes to the main camera
            // are not copied.
            m_camera_helper = new GameObject("Offscreen renderer", typeof(Camera));
            m_camera_helper.camera.CopyFrom(main_camera);
            m_camera_helper.camera.cullingMask = LayerBits(Layer_OffscreenRender);
            m_camera_helper.transform.position = main_camera.transform.position; ;
            m_camera_helper.transform.rotation = main_camera.transform.rotation;

            m_camera_helper.SetActiveRecursively(false);
        }

        return m_camera_helper.camera;
    }


    protected override void OnCreated()
    {
    }

    void Start()
    {
        // Exclude from dafault stuff
        Camera main_camera = Camera.main; ;
        main_camera.cullingMask = main_camera.cullingMask & ~( LayerBits(Layer_OffscreenRender) | LayerBits(Layer_Invisible) );
    }
}

/*
 * Keeps the attached camera orthographic and, on Awake and again every frame, sets its
 * orthographic size from the screen aspect and a target screen size. The target size comes from
 * the first NDBManager found in the scene, looked up lazily and cached, or from Camera2D's target
 * values when there is none.
 */
using UnityEngine;

public class CameraSize : MonoBehaviour {

    NDBManager manager;

    void Awake() {
        camera.orthographic = true;
        SetUniform();
    }


    void Update() {
        SetUniform();
    }

    NDBManager findNBManager() {
        return FindObjectOfType( typeof( NDBManager ) ) as NDBManager;
    }
    float getTargetScreenWidth() {
        if( manager == null ) {
            manager = findNBManager();
        }

        if( manager != null ) {
            return manager.TargetScreenWidth;
        }
        return Camera2D.targetWidth;
    }

    float getTargetScreenHeight() {
        if( manager == null ) {
            manager = findNBManager();
        }

        if( manager != null ) {
            return manager.TargetScreenHeight;
        }

        print( "CameraSize: no manager!" );
        return Camera2D.targetHeight;
    }

    void SetUniform() {
        float size = getViewSize();

        if( size != camera.orthographicSize ) {
            camera.orthographicSize = size;
        }
    }

    /// <summary>
    /// Example: a 1024×768 target on a 1920×1080 screen gives aspect 1.78, above 1.33, so the size
    /// is 512 / 1.78 ≈ 288. On a narrower screen it stays at half the smaller target side, 384.
    /// </summary>
    public float getViewSize() {
        float aspect = (float)Screen.width / Screen.height;
        float targetAspect = getTargetScreenWidth() / getTargetScreenHeight();

        float viewSize = 0.5f * Mathf.Min( getTargetScreenHeight(), getTargetScreenWidth() );
        if( aspect > targetAspect ) {
            viewSize = 0.5f * getTargetScreenWidth() / aspect;
        }

        return viewSize;
    }

}

/*
 * Every frame, sets the camera's orthographic size from the size it had at Awake, and shrinks it
 * when the screen is wider than the native aspect ratio.
 */
using UnityEngine;

public class CameraSizeUpdater : MonoBehaviour
{
    public float NativeWidth = 1280f;
    public float NativeHeight = 800f;

    private float baseSize = 100f;

    private void Awake()
    {
        baseSize = camera.orthographicSize;
    }

    private void Update()
    {
        float staticCameraSize = baseSize;
        float nativeAspect = NativeWidth / NativeHeight;
        float viewportWidth = Screen.width;
        float viewportHeight = Screen.height;
        
        // Example: the native aspect 1280/800 is 1.6. On a 1920x1080 screen, 1080*1.6=1728 < 1920,
        // so the size becomes baseSize*1.6/1.78, about 0.9*baseSize. Narrower screens keep
        // baseSize.
        bool adjustNeeded = (viewportHeight * nativeAspect) < viewportWidth;
        Camera c = Inv.NotNull(camera);
        if (adjustNeeded)
        {
            float screenAspect = viewportWidth/viewportHeight;
            float adjustFactor = nativeAspect / screenAspect;
            c.orthographicSize = adjustFactor * staticCameraSize;
        }
        else
        {
            c.orthographicSize = staticCameraSize;
        }
    }
}

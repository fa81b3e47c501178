/// <summary>
/// Target size of the view that CameraSize fits to the screen when the scene has no NDBManager.
/// </summary>
public static class Camera2D
{
    public static float targetWidth = 1024;
    public static float targetHeight = 768;
}

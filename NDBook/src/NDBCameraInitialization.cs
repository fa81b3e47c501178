/*
 * Makes the camera orthographic, sized to the book's screen height, with the book's background
 * color, and places it at z -10; the values come from the startup parameters.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class NDBCameraInitialization : MonoBehaviour 
{
	void Awake ()
    {
        NDBookStarupParameters starupParams = Inv.NotNull(NDBookStarupParameters.Instance);

        float PPU = 1.0f;
        camera.isOrthoGraphic = true;
        // Orthographic size is half the visible height, so a ScreenHeight of 768 gives 384.
        camera.orthographicSize = starupParams.Parameters.ScreenHeight / 2.0f * PPU;
        camera.backgroundColor = starupParams.Parameters.BackgroundColor;
        transform.position = new Vector3(0, 0, -10);
	}
}

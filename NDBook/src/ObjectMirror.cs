/*
 * Shows a live front-camera image on this object's material. A flag shared by all mirrors records
 * that webcam authorization has been requested. Until it is set, init starts initCam, which waits
 * for the request, sets the flag and calls init again to pick the camera and start the texture.
 * OnDestroy stops the texture.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class ObjectMirror : ObjBase {
		void Start () {
				init ();
		}
	
		private void init(){
				string deviceName = null;
				// The first mirror asks for authorization and looks the camera up once the answer
				// has come, calling this again.
				if (!autorized) {
						StartCoroutine (initCam ());
						return;
				}

				print (Application.HasUserAuthorization(UserAuthorization.WebCam));
				if(Application.HasUserAuthorization(UserAuthorization.WebCam)){
						WebCamDevice[] devices = WebCamTexture.devices;
						foreach (WebCamDevice device in devices){
								 // If several front-facing cameras exist, the last one listed is
								 // used; with none, nothing is shown.
								 if (device.isFrontFacing) deviceName = device.name;
						}
					
						print(deviceName);
						if(deviceName!=null){
								webcamTexture = new WebCamTexture(deviceName, 128, 128, 30);
								renderer.material.mainTexture = webcamTexture;
								webcamTexture.Play();
						}
				}
		}

	private static bool autorized = false;
	private WebCamTexture webcamTexture;

	void OnDestroy(){
		if(webcamTexture!=null) webcamTexture.Stop();
	}

	private IEnumerator initCam(){
		yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
		// The flag is set whatever the user answered, so init still checks the actual
		// authorization before opening the camera.
		autorized = true;
		init ();
	}
}

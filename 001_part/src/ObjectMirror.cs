using UnityEngine;
using System.Collections;

using System.Collections.Generic;

/// <summary>
/// Shows the front camera image as this object's main texture.
/// </summary>
public class ObjectMirror : ObjBase {
		void Start () {
				init ();
		}
	
		private void init(){
				string deviceName = null;
				// Authorization is only requested here; the camera lookup below runs in the same
				// call and does not wait for the answer.
				if (!autorized) {
						StartCoroutine (initCam ());
				}

				print (Application.HasUserAuthorization(UserAuthorization.WebCam));
				if(Application.HasUserAuthorization(UserAuthorization.WebCam)){
						WebCamDevice[] devices = WebCamTexture.devices;
						// If several cameras face the front, the last one listed wins.
						foreach (WebCamDevice device in devices){
								 if (device.isFrontFacing) deviceName = device.name;
						}
					
						print(deviceName);
						if(deviceName!=null){
								WebCamTexture webcamTexture = new WebCamTexture(deviceName, 128, 128, 30);
								renderer.material.mainTexture = webcamTexture;
								webcamTexture.Play();
						}
				}
		}

	private static bool autorized = false;

	private IEnumerator initCam(){
		yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
	
	}
}

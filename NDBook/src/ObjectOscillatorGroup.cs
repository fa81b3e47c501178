/*
 * In Awake, adds an ObjectOscillator to every child and configures it, drawing each child's
 * amplitudes and duration at random from the min-max ranges so the group moves unevenly. All
 * children start on one shared message. That message is messageToStart if given, otherwise a name
 * built from this object's instance ID, which is also stored as its onTapMessage.
 */
using UnityEngine;


public class ObjectOscillatorGroup : TouchObject {
		
	public float actionTimeMin=1f, actionTimeMax=2f, oscillNum=3;
		public float dir=0;
		public bool startOnAwake=false, loop=false, half=false;
		public string messageToStart;
		public float dxMin=10, dxMax=20, dyMin=10, dyMax=20;
		
		void Awake(){
				for(int i=0; i<transform.GetChildCount(); i++){
						GameObject child=transform.GetChild(i).gameObject;
						child.AddComponent<ObjectOscillator>();
						ObjectOscillator oscill=child.GetComponent<ObjectOscillator>();
						if(messageToStart!=null && messageToStart.Length>0) {
								oscill.messageToStart=messageToStart;
						}
						else {
								if(onTapMessage==null || onTapMessage.Length==0){
										onTapMessage="OBJECT-OSCILLATOR-"+gameObject.GetInstanceID().ToString()+"-CLICK";
								} 
								oscill.messageToStart=onTapMessage;
						}
						oscill.maxDX=Random.Range (dxMin, dxMax);
						oscill.maxDY=Random.Range (dyMin, dyMax);
						oscill.actionTime=Random.Range (actionTimeMin, actionTimeMax);
						oscill.oscillNum=oscillNum;
						if(dir==0){
								// Rounding yields 0 or 1, so each child gets dir -1 or 1 at
								// random.
								oscill.dir=-1+2*Mathf.Round(Random.Range(0f, 1f));
						}
						else {
								oscill.dir=dir;
						}
						// ObjectOscillator reads startOnAwake in its Start, which runs after this
						// Awake, so the value copied here still takes effect.
						oscill.startOnAwake=startOnAwake;
						oscill.loop=loop;
						oscill.half=half;
				}
		}

}

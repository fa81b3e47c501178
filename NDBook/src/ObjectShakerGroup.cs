/*
 * Turns every child into an ObjectShaker in Awake, giving each a random maximum angle and shake
 * time from the min-max ranges and copying the shared settings, so the children rock out of step.
 * They all listen for one start message. That message is messageToStart, or else a generated name
 * also stored as this object's onTapMessage, and Start sends it when startOnAwake is set.
 */
using UnityEngine;


public class ObjectShakerGroup : TouchObject {
		public float angleMin=40, angleMax=50;	
	public float shakeTimeMin=1f, shakeTimeMax=2f, shakeNum=1;
		public float dir=0;
		public bool startOnAwake=false, loop=false, half=false, linear=false;
		public string messageToStart;
		
		void Awake(){
				for(int i=0; i<transform.GetChildCount(); i++){
							
						GameObject child=transform.GetChild(i).gameObject;
						child.AddComponent<ObjectShaker>();
						ObjectShaker shaker=child.GetComponent<ObjectShaker>();
						
						if(messageToStart!=null && messageToStart.Length>0) {
								shaker.messageToStart=messageToStart;
						}
						else {
								if(onTapMessage==null || onTapMessage.Length==0){
										// The instance ID makes the generated name differ between
										// groups, so one group's message does not start another
										// group's children.
										onTapMessage="OBJECT-SHAKER-"+gameObject.GetInstanceID().ToString()+"-CLICK";
								} 
								shaker.messageToStart=onTapMessage;
						}
						shaker.angleMax=Random.Range (angleMin, angleMax);
						shaker.shakeTime=Random.Range (shakeTimeMin, shakeTimeMax);
						shaker.shakeNum=shakeNum;
						if(dir==0){
								// Rounding gives 0 or 1, so each child's dir is -1 or 1.
								shaker.dir=-1+2*Mathf.Round(Random.Range(0f, 1f));
						}
						else {
								shaker.dir=dir;
						}
						shaker.startOnAwake=startOnAwake;
						shaker.loop=loop;
						shaker.linear=linear;
						shaker.half=half;
				}
		}
		
		void Start(){
				if(startOnAwake){
						// The children's Awake ran inside AddComponent, before startOnAwake was
						// set, so this broadcast of their start message starts them.
						SendMessage ((messageToStart!=null && messageToStart.Length>0) ? messageToStart : onTapMessage);
				}
		}
		
}

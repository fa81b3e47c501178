/*
 * Wobbles the object around its local starting position with a sine wave of oscillNum cycles per
 * actionTime, whose amplitude shrinks linearly to zero unless loop keeps it constant. activate
 * records the start position and picks the direction signs. Update_This applies getVector until
 * actionTime ends, then restores the position and either stops or restarts.
 */
using UnityEngine;


public class ObjectOscillator : TouchObject {
			
		public float maxDX=20, maxDY=20;	
	public float actionTime=1f, oscillNum=3;
		public float dir=0;
		public bool startOnAwake=false, loop=false, half=false;
		public string messageToStart;
		
		private Vector3 startPosition=Vector3.zero;
		private float dirSignX=1, dirSignY=1;
		private bool isON=false;
		private float startTime;
		
		void Start(){
				if(startOnAwake){
						activate ();
				}
		}
		
		protected override void Update_This () {
				if(isON){
						float dTime=Time.time-startTime;
						if(dTime>=actionTime){
								if(loop){
									startTime=Time.time;
								}
								else isON=false;
								transform.localPosition=startPosition;
						}
						else {
								transform.localPosition=startPosition+ getVector(dTime);
						}
				}
		}

		private Vector3 getVector(float dtime){
				// Both axes share one phase, so the object moves back and forth along a single
				// line whose slope comes from maxDX, maxDY and the signs.
				float currentDX=Mathf.Sin(oscillNum*2*Mathf.PI*dtime/actionTime);
				float currentDY=Mathf.Sin(oscillNum*2*Mathf.PI*dtime/actionTime);
			
				

				// Example: oscillNum 3, actionTime 1 and maxDX 20 at t=1/12 s give sin(π/2)=1
				// times the remaining share 11/12, so dX is about 18.3.
				float dX=dirSignX*currentDX*maxDX*(actionTime-dtime)/actionTime;
				float dY=dirSignY*currentDY*maxDY*(actionTime-dtime)/actionTime;

				if(loop) {
						dX=dirSignX*maxDX*currentDX;
						dY=dirSignY*maxDY*currentDY;
				}
				// half folds every swing to the side given by the signs, so the object bounces out
				// and back instead of crossing its start point.
				if(half){
						dX=Mathf.Abs (dX)*dirSignX;
						dY=Mathf.Abs (dY)*dirSignY;
				}
				return new Vector3(dX, dY, 0);

		}
		
		private void activate(){
				if(!isON){
						isON=true;
						
						if(dir==0){
								// Rounding a random number in [0,1] gives 0 or 1, so each sign is
								// independently 1 or -1. A non-zero dir is used as it stands for
								// both axes.
								dirSignX=1-2*Mathf.Round(Random.Range(0f, 1f));
								dirSignY=1-2*Mathf.Round(Random.Range(0f, 1f));
						}
						else {
								dirSignX=dirSignY=dir;
						}
						startTime=Time.time;
						startPosition=transform.localPosition;
				}
		}
		
		override protected void CatchMessage(string message){
				if((message!=null)&&(message.Length>0)){
						if(message==messageToStart){
								activate ();
						}
				}
		}
		
		override protected void onTapAction(){
				activate ();
		}

}

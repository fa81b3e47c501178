/*
 * Rocks the object about the screen axis through its own position by an angle that varies with
 * time: a decaying sine, a steady sine when looping, or a triangle wave when linear. activate
 * stores the starting rotation and direction sign. Each Update_This first restores that rotation
 * and then rotates by getAngle, so angles never build up. When shakeTime ends, the shake restarts
 * on loop or otherwise sends onFinishMessage.
 */
using UnityEngine;


public class ObjectShaker : TouchObject {
		public float angleMax=45;	
	public float shakeTime=1f, shakeNum=1;
		public float dir=0;
		public bool startOnAwake=false, loop=false, half=false;
		public string messageToStart;
		
		private Quaternion startRotation;
		private float dirSign=1;
		private bool isON=false;
		private float startTime;
		public string onFinishMessage;
		public bool linear=false;
		
		void Awake(){
				if(startOnAwake){
						activate ();
				}
		}
		
		protected override void Update_This () {
				if(isON){
						float dTime=Time.time-startTime;
						transform.localRotation=startRotation;
						if(dTime>=shakeTime){
								isON=false;
								if(loop){
								 		// activate runs after isON was cleared and the rotation
								 		// reset, so each new pass starts from the original
								 		// rotation and, with dir 0, a new random sign.
								 		activate();
								}
								else {
										if(onFinishMessage!=null && onFinishMessage.Length>0){
												SendMessage(onFinishMessage);
										}
								}
						}
						else {
								transform.RotateAround (transform.position, Vector3.back, getAngle(dTime));
						}
				}
		}

		private float getAngle(float dtime){
				float currentAngle=0;
				float period=shakeTime/shakeNum;
				// dpTime is the time within the current period shakeTime/shakeNum.
				float dpTime=dtime-Mathf.Floor(dtime/period)*period;
				if(linear){
						
						float angle=360*dpTime/(shakeTime/shakeNum);
						currentAngle=angle;
						// The 0-360 phase angle becomes a triangle wave: rising to 90, falling
						// through 180 to -90 at 270, then returning to 0. With shakeTime 1 and
						// shakeNum 2, dpTime 0.125 gives 90 and so angleMax, and 0.375 gives
						// -angleMax.
						if(angle>90) currentAngle=180-angle;
						if(angle>270) currentAngle=angle-360;
						
						currentAngle=currentAngle/90*angleMax*dirSign;
				}
				else {
						if(loop){
								currentAngle=dirSign*angleMax*Mathf.Sin(dpTime*2*Mathf.PI*shakeNum/shakeTime);
						}
						else currentAngle=dirSign*angleMax*(shakeTime-dtime)/shakeTime
								*Mathf.Sin(shakeNum*2*Mathf.PI*dtime/shakeTime);
						// half applies only to the sine shapes, keeping every swing on one side.
						if(half)	{
								currentAngle=Mathf.Abs (currentAngle)*dirSign;
						}
				}
				return currentAngle;
		}
		
		private void activate(){
				if(!isON){
						isON=true;
						startTime=Time.time;
						startRotation=transform.localRotation;
						if(dir==0){
								dirSign=1-2*Mathf.Round(Random.Range(0f, 1f));
						}
						else {
								dirSign=dir;
						}
				}
		}
		
		override protected void CatchMessage(string message){
				if((message!=null)&&(message.Length>0)){
						if((message==messageToStart)&&(!isON)){
								activate ();
						}
				}
		}
		
		override protected void onTapAction(){
				activate ();
		}

}

/*
 * Pulses the object's scale from its current value toward scaleTo and back, number times within
 * scaleTime, once or continuously when loop is set. onTapAction captures the starting scale and
 * the clock. Update_This applies the pulse and, unless looping, restores the exact start scale and
 * onTapMessageOn at the end.
 */
using UnityEngine;


public class ObjectScale : TouchObject {
		public float scaleTo=1.5f;
		public float scaleTime=1f;
		public bool startFromAwake=false, loop=false;
		public int number=1;
		public string startMessage;
		

		private Vector3 startScale=Vector3.zero;
		private float startTime=-1;
		private bool onScale=false;

		void Start(){
				if(startFromAwake) activateOnTap ();
		}

		protected override void Update_This(){
				if(onScale){
						onTapMessageOn=false;
						float dTime=Time.time-startTime;
						if(dTime<scaleTime) {
								float cosPhase=Mathf.Cos (dTime*2*Mathf.PI*number/scaleTime);
								// The factor 1+0.5(1-cos)(scaleTo-1) is 1 at each cycle boundary
								// and scaleTo midway. Number 1, scaleTime 1 and scaleTo 1.5 give
								// 1.5 times the start scale at 0.5 s.
								transform.localScale=startScale*(1+0.5f*(1-cosPhase)*(scaleTo-1));
						}
						else {
								if(!loop){
										transform.localScale=startScale;
										onScale=false;
										onTapMessageOn=true;
								}
								else startTime=Time.time;
						}
				}
		}

		override protected void onTapAction(){
				if(!onScale) {
						startScale = transform.localScale;
						startTime=Time.time;
						onScale=true;
				}
		}

		override protected void CatchMessage(string message){
				if((message!=null)&&(message.Length>0)){
						if(message==startMessage) activateOnTap ();

				}
		}

}

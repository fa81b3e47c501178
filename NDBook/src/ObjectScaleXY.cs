/*
 * Pulses the object's x and y scale independently toward scaleX and scaleY times their starting
 * values and back, number times within scaleTime. onTapAction captures the start scale and time,
 * and startMessage or startFromAwake call activateOnTap. Update_This evaluates the pulse,
 * restarting it on loop or else restoring the start scale and onTapMessageOn.
 */
using UnityEngine;


public class ObjectScaleXY : TouchObject {
		public float scaleX=1.5f;
		public float scaleY=1.5f;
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
								// Starts from the start scale, so Z keeps its value.
								Vector3 tScale=startScale;
								// Each axis follows the same cosine curve with its own peak:
								// scaleX 2 and scaleY 1 double the width at mid-cycle while the
								// height stays put.
								tScale.x=startScale.x*(1+0.5f*(1-cosPhase)*(scaleX-1));
								tScale.y=startScale.y*(1+0.5f*(1-cosPhase)*(scaleY-1));
								transform.localScale=tScale;
						}
						else {
								// With loop set, the pulse repeats from the same captured start
								// scale. While onScale is true, a new tap is ignored.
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

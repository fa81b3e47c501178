/*
 * Makes the object hop straight up in local space and land where it started, on a parabola lasting
 * jumpTime, when tapped or when messageToStart arrives. onTapAction fixes the start point and the
 * motion constants. Update_This then evaluates the height until the time is up, keeping
 * onTapMessageOn false while the object is in the air.
 */
using UnityEngine;


public class ObjectJump : TouchObject {
		public float jumpHeight=200;
	public float jumpTime=1f;
		public string messageToStart;

		private Vector3 startPos=Vector3.zero;
		private float startTime=-1;
		private float v;
		private bool onJump=false;
		private float w;


		protected override void Update_This(){
				if(onJump){
						onTapMessageOn=false;
						float dTime=Time.time-startTime;
						if(dTime<jumpTime){
								float dy = v*dTime-w*dTime*dTime/2;
								transform.localPosition=new Vector3(startPos.x, startPos.y+dy, startPos.z);
						}
						else{
								// Landing snaps to startPos exactly, so a last frame that
								// overshoots jumpTime cannot leave the object off its start point.
								transform.localPosition=startPos;
								onJump=false;
								onTapMessageOn=true;
						}
				}
		}

		override protected void onTapAction(){
				if(!onJump) {
						float maxTime=0.5f*jumpTime;
						// With T = jumpTime/2, w=2h/T² and v=2h/T, so dy peaks at h when t=T and
						// returns to 0 at t=2T. For example, jumpHeight 200 and jumpTime 1 give
						// w=1600, v=800 and dy=200 at 0.5 s.
						w=2*jumpHeight/Mathf.Pow (maxTime, 2);
						v=jumpHeight/maxTime+w*maxTime/2;
						print (v.ToString());
						startPos=transform.localPosition;
						startTime=Time.time;
						onJump=true;
				}
		}

		override protected void CatchMessage(string message){
				if((message!=null)&&(message.Length>0)){
						if(message==messageToStart) onTapAction ();

				}
		}

}

/*
 * Sends the object along a parabolic hop in world x and y by jumpVector while its uniform scale
 * swells to scaleTo and back, all within jumpTime. onTapAction, also reached through
 * messageToStart, captures the start position, the start scale and the per-axis constants.
 * Update_This evaluates them until jumpTime passes, then snaps position and scale back exactly.
 */
using UnityEngine;


public class ObjectJump2D : TouchObject {
		public Vector3 jumpVector=Vector2.one*100;
		public string messageToStart;
		public float scaleTo=1;
	public float jumpTime=1f;
		
		private Vector3 startPos=Vector3.zero, startScale=Vector3.one;

	private Vector3 vs=Vector3.zero;
		private float startTime=-1;
		private float vx, vy;
		private bool onJump=false;
		private float wx, wy;
		private Vector3 ws=Vector3.zero;


		protected override void Update_This(){
				if(onJump){
						float dTime=Time.time-startTime;
						if(dTime<jumpTime){
								float dx=vx*dTime-wx*dTime*dTime/2;
								float dy = vy*dTime-wy*dTime*dTime/2;
						Vector3 dscale=vs*dTime-ws*dTime*dTime/2;
								transform.position=new Vector3(startPos.x+dx, startPos.y+dy, startPos.z);
						transform.localScale=startScale+dscale;
						}
						else{
								transform.position=startPos;
						transform.localScale=startScale;
								onJump=false;
								onTapMessageOn=true;
						}
				}
		}

		override protected void onTapAction(){
				if(!onJump) {
						startScale=transform.localScale;
						startPos = transform.position;
						startTime=Time.time;
						onJump=true;
						float maxTime=0.5f*jumpTime;
						// Each axis uses the plain jump curve: with T = jumpTime/2, the offset
						// reaches jumpVector at T and falls back to zero at 2T.
						wx=2*jumpVector.x/Mathf.Pow (maxTime, 2);
						vx=jumpVector.x/maxTime+wx*maxTime/2;
						wy=2*jumpVector.y/Mathf.Pow (maxTime, 2);
						vy=jumpVector.y/maxTime+wy*maxTime/2;
					// dscale is the change from the current scale to scaleTo. vs=2d/T and ws=2d/T²
					// make the scale reach scaleTo at the apex and return to the start scale at
					// landing; start 1 and scaleTo 2 give scale 2 at T.
					Vector3 dscale=scaleTo*Vector3.one-startScale;
					ws=2*dscale/Mathf.Pow (maxTime, 2);
					vs=2*dscale/maxTime;
				}
		}

		override protected void CatchMessage(string message){
				if((message!=null)&&(message.Length>0)){
						if(message==messageToStart) onTapAction ();
				}
		}


}

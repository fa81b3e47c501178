/*
 * Moves the object in a straight line in local x and y from moveFrom to moveTo over moveTime,
 * scaling it uniformly from scaleFrom to scaleTo, once or repeatedly when loop is set. moveStart
 * sets the clock, possibly part-way through, and move places the object for the current time.
 * Update_This calls move while running, and a tap or startMessage starts a stopped move.
 */
using UnityEngine;


public class ObjectMove : TouchObject {
		public Vector2 moveFrom = new Vector2(-1, 0);
		public Vector2 moveTo=new Vector2(1, 0);
		public bool startOnAwake=false;
		public string startMessage;
		public float scaleFrom=1, scaleTo=1;
		public float moveTime=1f;
		public float startPhase=-1;
		public bool loop=true;

		private bool onMove=false;
		private float startTime;

		void Awake(){
				if(startOnAwake){
						moveStart();
						// Placing the object straight away shows the starting phase before the
						// first update.
						move ();
				}
		}

		private void moveStart(){
				// startTime is pushed into the past so the motion begins part-way: startPhase 0.5
				// with moveTime 2 sets it one second back, starting halfway. A negative startPhase
				// picks a random offset of up to one moveTime instead.
				if(startPhase<0){
						startTime=Time.time-Random.Range (moveTime, 0f);
				}
				else {
						startTime=Time.time-startPhase*moveTime;
				}
				onMove=true;
		}

		private void move(){
				float dTime=Time.time-startTime;
				float x=moveFrom.x+(moveTo.x-moveFrom.x)*dTime/moveTime;
				float y=moveFrom.y+(moveTo.y-moveFrom.y)*dTime/moveTime;
				transform.localPosition=new Vector3(x, y, transform.localPosition.z);

				float scale=scaleFrom+(scaleTo-scaleFrom)*dTime/moveTime;
				transform.localScale=Vector3.one*scale;

				// On a loop the next pass starts again at moveFrom, so the object jumps back
				// rather than reversing.
				if(dTime>moveTime){
						if(loop){
								startTime=Time.time;
						}
						else onMove=false;
				}
		}

		protected override void Update_This () {
				if(onMove) move ();
		}

		override protected void onTapAction(){
				if(!onMove){
						moveStart();
				}
		}

		override protected void CatchMessage(string message){
				if(message.Length>0){
						
						if(message==startMessage){
								onTapAction ();
						}
				}
		}

}

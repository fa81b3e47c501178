/*
 * While switched on, sends messageToTrow repeatedly, each time after a fresh random delay between
 * minDelay and maxDdelay. A tap, the messageToStart message and startOnAwake all go through
 * activate, which toggles the generator, so a second tap or message switches it off.
 */
using UnityEngine;


public class ObjectMessageGenerator : TouchObject {
		public string messageToTrow;
		public string messageToStart;

		public bool startOnAwake=false;
		public float minDelay=1, maxDdelay=2;
		private bool isPlaying=false;
		private float lastTime, randomDelta;

		void Awake(){
				if(startOnAwake) activate();
		}

		private void activate(){
				// Switching on resets the clock and draws the first delay. Switching off leaves
				// both values untouched, since Update_This ignores them while stopped.
				isPlaying=!isPlaying;
				if(isPlaying){
						lastTime=Time.time;
						randomDelta=Random.Range(minDelay, maxDdelay);
				}
		}

		protected override void Update_This () {
				if(isPlaying){
						float dTime=Time.time-lastTime;
						if(dTime>=randomDelta){
								SendMessage (messageToTrow);
								randomDelta=Random.Range(minDelay, maxDdelay);
								lastTime=Time.time;
						}
				}
		}

		protected override void CatchMessage(string message){
				if((message!=null)&&(message.Length>0)){
						if(message==messageToStart) activate();

				}
		}

		protected override void onTapAction(){
				activate ();
		}
}

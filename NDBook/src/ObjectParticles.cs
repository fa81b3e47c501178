using UnityEngine;


/// <summary>
/// Switches the particle emitter on or off; taps toggle it only when changeOnTap is set, and the
/// start message turns it on, or toggles it when changeOnTap is set.
/// </summary>
public class ObjectParticles : TouchObject {
		public bool startOnAwake=false;
		public bool changeOnTap=false;
		public string messageToStart;
		
		// Use this for initialization
		void Awake () {
				if(startOnAwake) {
						particleEmitter.emit=true;
				}
				else particleEmitter.emit=false;
		}
		
		override protected void CatchMessage(string message){
				if((message!=null)&&(message.Length>0)){
						if(message==messageToStart) {
								// Without changeOnTap the tap action leaves the emitter as it is, so
								// the start message turns it on here.
								if(!changeOnTap) particleEmitter.emit=true;
								activateOnTap();
						}
				}
		}

		
		override protected void onTapAction(){
				if((particleEmitter.emit)&&(changeOnTap)){
						particleEmitter.emit=false;
				}
				else if(changeOnTap){
						particleEmitter.emit=true;
				}
		}
}

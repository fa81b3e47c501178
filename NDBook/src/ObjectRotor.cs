/*
 * Spins the object about its z axis with iTween by rotationNumber turns in direction dir over
 * rotationTime, eased or linear, once or looping. A tap, startOnAwake or messageToStart (through
 * activateOnTap) leads to activate. activate builds the tween options with Hash and refuses to
 * start a new rotation while the previous one is still within its time.
 */
using UnityEngine;
using System.Collections;


public class ObjectRotor : TouchObject {
  public bool startOnAwake=false;
	 public string messageToStart;
  public bool loop=false;
  public bool linear=false;
  public float rotationTime=1;
  public float rotationNumber=1;
  public int dir=1;
  private float startTime=-1;

  // Use this for initialization
	void Awake () {
		if(startOnAwake) {
	   	activate ();
	  }
  } // void Awake ()

	/// <summary>
	/// Pairs alternating arguments into key/value entries; Hash("time", 1, "looptype", "none")
	/// gives two entries. An odd count logs an error and returns null.
	/// </summary>
	public static System.Collections.Hashtable Hash(params object[] args){
		System.Collections.Hashtable hashTable = new System.Collections.Hashtable(args.Length/2);
		if (args.Length %2 != 0) {
			Debug.LogError("Rotator Error: Hash requires an even number of arguments!");
			return null;
		}
		else {
			for(int i = 0; i < args.Length-1; i+=2) {
				hashTable.Add(args[i], args[i+1]);
			}
			return hashTable;
		} // if (args.Length %2 != 0) 
	} // public static System.Collections.Hashtable Hash(params object[] args)

  private void activate(){
  	// startTime stays -1 until the first rotation, so the first call always passes. Later calls
  	// pass only once rotationTime has elapsed since the last start.
  	if((startTime<0)||(Time.time>startTime+rotationTime)) {
	    startTime=Time.time;
	    string loopType="none";
	    string easeType="easeInOutSine";
	    if(linear) easeType="linear";
	    // Looping forces linear easing, so repeated turns join without slowing at each boundary.
	    if(loop){
	      loopType="loop";
	      easeType="linear";
	    }
	    // RotateBy treats amount as whole turns, so rotationNumber 1 with dir -1 gives one full
	    // turn the other way.
	    iTween.RotateBy(gameObject, Hash("amount", new Vector3(0, 0, rotationNumber*dir), 
	                             "time", rotationTime, 
	                             "looptype", loopType, "easetype", easeType));
	  } // if((startTime<0)||(Time.time>startTime+rotationTime))
  } // private void activate()

  override protected void CatchMessage(string message){
    if((message!=null)&&(message.Length>0)){
      if(message==messageToStart){
        activateOnTap();
      }
    }
  } // override protected void CatchMessage(string message)

  override protected void onTapAction() {
    activate ();
  } // override protected void onTapAction()

}

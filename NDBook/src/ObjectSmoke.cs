/*
 * Emits smoke puffs every generateTime seconds while not frozen or paused. Each puff is the
 * Resources prefab named sampleName, instantiated at this object's position, with an
 * ObjectSmokeSample attached carrying the wind, scale, fade and lifetime settings. From then on
 * the puff moves and fades by itself. playOnStart decides the initial pause state, and
 * stateSwitchMessage toggles it.
 */
using UnityEngine;


public class ObjectSmoke : ObjBase {
	public string sampleName="none";
	public float sampleAlfaFrom=1, sampleScaleFrom=0.1f;
	public float sampleScale=1, generateTime=1;
	public float windDirection, windForce;	
	public bool playOnStart=true;
	public bool useGravitation=false;
	public float cloudLifeTime=10;
	public string stateSwitchMessage;

	private float lastTime;
	private bool pause=false;
		
		void Start () {
				if(!playOnStart) {
						pause=true;
				} 
		}

	private void startClouds(){
		lastTime=Time.time;
		for(int i=0; i<10; i++){
			generateCloud (i);
		}
	}
	
	private GameObject generateCloud(float time){
		GameObject clSample=Instantiate(Resources.Load(sampleName), transform.position, transform.rotation) as GameObject;
		// The puff is parented to the root before the sample component is added, so the sample's
		// Awake records its local position under the root.
		clSample.transform.parent=transform.root;
		clSample.AddComponent<ObjectSmokeSample>();
		ObjectSmokeSample cSample=clSample.GetComponent<ObjectSmokeSample>();
		cSample.sampleName=sampleName;
		cSample.windForce=windForce;
		cSample.windDirection=windDirection;
		// Each puff's size varies by up to 10% below sampleScale.
		cSample.sampleScale=sampleScale*Random.Range(0.9f, 1f);
		cSample.sampleScaleFrom=sampleScaleFrom;
		cSample.sampleAlfaFrom=sampleAlfaFrom;
		cSample.useGravitation=useGravitation;
		cSample.lifeTime=cloudLifeTime;
		// setTime makes the puff start as if it were already time seconds old.
		cSample.setTime (time);
		return clSample;
	}
	
	void Update () {
		// lastTime starts at zero, so the first puff appears once Time.time reaches generateTime.
		if(!frozen && !pause && Time.time-lastTime>=generateTime){
				lastTime=Time.time;
			generateCloud(0);
		}
	}

	override protected void CatchMessage(string message){
			if(message==stateSwitchMessage) pause=!pause;
	}

}

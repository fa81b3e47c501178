/*
 * Animates one smoke puff over its lifeTime. move drifts it from its Awake position under constant
 * wind acceleration, optionally with gravity, and grows and turns it. fade raises its alpha from
 * sampleAlfaFrom at the start and lowers it to zero near the end, after which the object is
 * deleted. setTime shifts the start time back so a puff can begin part-way through its life.
 */
using UnityEngine;


public class ObjectSmokeSample : ObjBase {
	public string sampleName;
	public float windDirection, windForce;
	public float sampleScaleFrom;
	public float sampleScale=1, sampleAlfaFrom=1;
	public bool useGravitation;
	public float lifeTime=10;
	
	private float startTime=Time.time;
	/// <summary>
	/// dA changes this puff's wind angle by up to ±10%, so the puffs spread.
	/// </summary>
	private float dA=Random.Range(-0.1f, 0.1f);
	private float mass=0.01f;
	private float fadeRate=0.3f;
	
	private Vector3 startPos=Vector3.zero;
		void Awake(){
				startPos=transform.localPosition;

		}

		void Start () {
				setAlfa (sampleAlfaFrom);
		}
	
	void Update () {
		move();
		fade();
		
		if(Time.time-startTime>lifeTime){
				Delete(gameObject);
		}
	}
	
	public void setTime(float time){
		startTime=Time.time-time;
		move ();
	}
	
	private void fade(){
		float dTime=Time.time-startTime;
		float fadeTime=lifeTime*fadeRate;
		float fadeInTime=2*lifeTime*fadeRate;
				if(dTime>lifeTime-fadeTime){
						Color color=renderer.material.color;
						// Alpha drops by deltaTime/fadeTime each frame, so a fully opaque puff
						// reaches zero over the last 30% of its life; lifeTime 10 fades from 7 s
						// to 10 s.
						setAlfa( Mathf.Max(0, color.a-Time.deltaTime/fadeTime) );
				}
		if(sampleAlfaFrom<1){
			if(dTime<fadeInTime){
				// The fade-in spans the first 60% of life, rising linearly from sampleAlfaFrom to
				// 1; lifeTime 10 ends it at 6 s, before the fade-out begins.
				setAlfa(sampleAlfaFrom+(1-sampleAlfaFrom)*dTime/fadeInTime);
			}
		}
	}
	
	private void setAlfa(float alfa){
		Color color=renderer.material.color;
		color.a=alfa;
		renderer.material.color=color;
	}
	
	private void move(){
				if(!frozen){
						float dTime=Time.time-startTime;
						float weight=(mass)*9.8f;
						if(!useGravitation) weight=0; 
						float curAngle=(1+dA)*windDirection*(Mathf.PI)/180;
						// Displacement is ½·a·t²: windForce 1 at direction 90 with dA 0 shifts y
						// by 2 and x by about 0 after 2 s. Gravity subtracts 0.098 from the y
						// acceleration.
						float shiftX=windForce*Mathf.Cos(curAngle)*dTime*dTime/2;
						float shiftY=(windForce*Mathf.Sin(curAngle)-weight)*dTime*dTime/2;
						transform.localPosition=new Vector3(startPos.x+shiftX, startPos.y+shiftY, startPos.z);
						
						transform.localScale=getScale(dTime);
						transform.RotateAround(Vector3.forward, Time.deltaTime/3);
				}
	}
	
	private Vector3 getScale(float dt){
		// Size grows by t³/125, adding 1 at 5 s, from a floor of 0.1, and all of it is multiplied
		// by sampleScale.
		float scale=Mathf.Max(sampleScaleFrom, 0.1f)+Mathf.Pow(dt, 3)/125;
		return Vector3.one*scale*sampleScale;
	}
}

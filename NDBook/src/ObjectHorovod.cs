/*
 * Moves every child of this object around an ellipse fitted to the children's starting world
 * positions, making one full turn per rotationTime in the direction set by dir. Start normalises
 * dir and calls init, which records each child's polar angle and relative distance from the
 * centre. Update then turns those angles with time and rewrites each child's x and y, keeping its
 * z.
 */
using UnityEngine;


public class ObjectHorovod : TouchObject {
		private float x0, y0;
		private float[] angle;
		private float[] rate;
	public float rotationTime=1.0f;
		public int dir=1;
		private float a = 1, b = 1;
		private float startTime;


		void Start () {
				// Any positive dir becomes 1 and anything else, including 0, becomes -1, so the
				// speed never depends on its size.
				if(dir > 0 ) dir=1;
				else dir=-1;

				init ();
				startTime=Time.time;
		}

		/// <summary>
		/// Takes the bounding box of the children's positions: its centre is (x0, y0), and its
		/// half-width and half-height are the semi-axes a and b. Example: children at (-2,0),
		/// (2,0), (0,1) and (0,-1) give centre (0,0), a=2 and b=1.
		/// </summary>
		private void init(){
				float maxX=0, maxY=0, minX=0, minY=0;
				for(int i=0; i<base.transform.GetChildCount(); i++){
						Vector3 pos=base.transform.GetChild(i).transform.position;
						if(i==0){
								maxX=minX=pos.x;
								maxY=minY=pos.y;
						}
						else{
								maxX=Mathf.Max (maxX, pos.x);
								minX=Mathf.Min (minX, pos.x);
								maxY=Mathf.Max (maxY, pos.y);
								minY=Mathf.Min (minY, pos.y);
						}
				}
				x0=(maxX+minX)/2;
				y0=(maxY+minY)/2;
				a=Mathf.Abs (maxX-minX)/2;
				b=Mathf.Abs (maxY-minY)/2;
				angle=new float[base.transform.GetChildCount()];
				rate=new float[base.transform.GetChildCount()];

				for(int i=0; i<base.transform.GetChildCount(); i++){
						Vector3 pos=base.transform.GetChild(i).transform.position;
						angle[i]=Mathf.Atan2 (pos.y-y0, pos.x-x0);
						// lMax is the length of (a·cosθ, b·sinθ). For the child at (0,1) in the
						// example, θ=π/2, lMax=1 and lCur=1, so its rate is 1.
						float lMax=Mathf.Sqrt (Mathf.Pow (a*Mathf.Cos (angle[i]), 2)+Mathf.Pow (b*Mathf.Sin (angle[i]), 2));
						float lCur=Mathf.Sqrt (Mathf.Pow (pos.x-x0, 2)+Mathf.Pow (pos.y-y0, 2));
						// Distance ratio, so a child halfway out on its ray orbits at half the
						// ellipse radius; a child at the centre (a lone child) stays there.
						rate[i]=lMax>0 ? lCur/lMax : 0;
				}
		}

		void Update () {
				float dTime=Time.time-startTime;
				// Restarting the clock after a whole turn adds exactly 2π to every angle, so
				// positions stay continuous while dTime stays small.
				if(dTime>=rotationTime) { 
						startTime=Time.time;	
						dTime=0;
				}
				for(int i=0; i<base.transform.GetChildCount(); i++){
						Transform tr=base.transform.GetChild(i);
						Vector3 pos=tr.position;
						float curAngle=angle[i]+dir*Mathf.PI*2*dTime/rotationTime;
						pos.x=x0+rate[i]*a*Mathf.Cos(curAngle);
						pos.y=y0+rate[i]*b*Mathf.Sin(curAngle);
					
						tr.position=pos;
				}
		}

}

/*
 * Pins the object once, at Start, to the left or right and bottom or top edge of the screen. It
 * sets the world x or y to plus or minus half the screen size converted by screenToWorldX, placing
 * the edges symmetrically about the world origin. A NONE choice leaves that coordinate as it is.
 */
using UnityEngine;


public class ObjectOnSide : TouchObject {
		
		public enum AlignX {NONE, LEFT, RIGHT};
		public AlignX alignX;
		public enum AlignY {NONE, BOTTOM, TOP};
		public AlignY alignY;

		private float screen2World(float xy){
				return screenToWorldX(xy);
		}

		void Start () {
				float x=screen2World(Screen.width/2f);
				float y=screen2World(Screen.height/2f);
				Vector3 pos=transform.position;
				switch (alignX){
						case AlignX.LEFT: pos.x=-x;
							break;
						case AlignX.RIGHT: pos.x=x;
							break;
				}
			
				switch (alignY){
						case AlignY.BOTTOM: pos.y=-y;
							break;
						case AlignY.TOP: pos.y=y;
							break;
				}
				transform.position=pos;
		}
}

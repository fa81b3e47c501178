/*
 * Shows one state object at a time as a child, instantiated from the Resources prefab named after
 * the state. Start replaces any existing child with the base state. A message found in
 * stateSwitchMessages switches to the state at the same index in stateNames. Update switches back
 * to the base state once stateDuration has passed in any other state.
 */
using UnityEngine;


public class ObjectStates : ObjBase {
		public string baseStateName;
		public string[] stateNames;
		public string[] stateSwitchMessages;
		public float stateDuration=1;

		private GameObject state;
		private string currentStateName;
		private float dTime=0;

		void Start () {
				// Only the first existing child is deleted before the base state is created.
				if(transform.childCount>0){
					  state=transform.GetChild(0).gameObject;
				}
				if(state!=null){
						deleteState (state);
				}
				state=getState(baseStateName);
				currentStateName=baseStateName;
		}

		void Update () {
				dTime+=Time.deltaTime;
				if(currentStateName!=baseStateName && dTime>=stateDuration){
						updateState (baseStateName);
				}
		}

		override protected void CatchMessage(string message){
				string stateName=null;
			// The two arrays are read in parallel; if several entries match, the last one wins,
			// and a message that matches none changes nothing.
			for(int i=0; i<stateSwitchMessages.Length; i++){
					if(stateSwitchMessages[i]==message) {
						stateName=stateNames[i];
					}
			}
			if(stateName!=null){
					updateState (stateName);
			}
	}

	private void updateState(string stateName){
			deleteState (state);
			state=getState (stateName);
				currentStateName=stateName;
				// Resetting dTime restarts the stateDuration countdown, even when the same state
				// is requested again.
				dTime=0;
	}
	
	private GameObject getState(string stateName){
			GameObject sState=null;
			GameObject rState=Resources.Load(stateName) as GameObject;
			// If no prefab has that name, the state stays null and nothing is shown.
			if(rState!=null) {
					sState=Instantiate(rState, transform.position, transform.rotation) as GameObject;
					sState.transform.parent=gameObject.transform;
			}
			return sState;
	}
	
	private void deleteState(GameObject obj){
			Delete (obj);
	}
	
}

/*
 * On Awake, copies the target screen width and height from the startup parameters into the
 * NDBManager on the same object; both lookups go through Inv.NotNull first.
 */
using UnityEngine;

[RequireComponent(typeof(NDBManager))]
public class NDBManagerInitialization : MonoBehaviour 
{
	void Awake () 
	{
        NDBookStarupParameters   starupParams = Inv.NotNull(NDBookStarupParameters.Instance);
        NDBManager               manager      = Inv.NotNull(GetComponent<NDBManager>());
        
        manager.TargetScreenWidth   = starupParams.Parameters.ScreenWidth;
        manager.TargetScreenHeight  = starupParams.Parameters.ScreenHeight;
	}	
}

using UnityEngine;

public class ButtonHome : TouchObject {
    protected override void onTapAction() {
		//  Switch to the first page
		MonoBehaviourWrappedSingleton<Events>.Self.Send<int>( "NDBook.Game.SwitchToPage", 0 );
    }
}

/*
 * Sends this element's PageIndex as a page-switch request, doing nothing when no handler is
 * subscribed.
 */
using UnityEngine;

//  Prototype for index element
public class NDBIndexElement : MonoBehaviour
{
    public int PageIndex = -1;

    public void Selected() {
        try {
            MonoBehaviourWrappedSingleton<Events>.Self.Send<int>( "NDBook.Game.AttemptToSwitchPageFromIndex", PageIndex );
        }
        catch( EventNotHandled ) { }
    }
}

/*
 * While the GameObject is enabled, subscribes the attributed methods of every component on it
 * through Events.InitializeSubscriber, and unsubscribes them all when it is disabled.
 */
using UnityEngine;
using System.Collections.Generic;


public class EventsAutoSubscriber : MonoBehaviour
{
    //----------------------------------
    //  Methods
    //----------------------------------
    void OnEnable()
    {
        // OnDisable resets the list to null, so enabling again after a disable passes this check.
        Inv.Ensure(m_subscribers == null);
        m_subscribers = new List<IEventSubscriber>();
        foreach (Component c in gameObject.GetComponents<Component>())
        {
            IEventSubscriber subscriber = MonoBehaviourWrappedSingleton<Events>.Self.InitializeSubscriber(c);
            // Components with no handler methods return null and are skipped.
            if (subscriber != null)
            {
                m_subscribers.Add(subscriber);
            }
        }
    }

    void OnDisable()
    {
        if (m_subscribers != null)
        {
            m_subscribers.ForEach(s => s.Unsubscribe());
            m_subscribers.Clear();
            m_subscribers = null;
        }
    }
    //----------------------------------
    //  Fields
    //----------------------------------
    private List<IEventSubscriber> m_subscribers;
}

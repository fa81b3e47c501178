/*
 * Helpers that attach action instances built from NDBActionDesc to an object's ActionsContainer,
 * which is found by the event type string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

internal static class NDBUtils
{
    public static void AddAction(object p_object, NDBActionDesc p_action_desc)
    {
        Inv.CheckNotNull(p_object);
        Inv.CheckNotNull(p_action_desc);

        Type inspected_object_type = p_object.GetType();

        // Looks up a public or non-public instance property named after EventType and calls its
        // getter, which must return an ActionsContainer. A null result from CreateActionInstance
        // is skipped without logging.
        PropertyInfo pi = inspected_object_type.GetProperty(p_action_desc.EventType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (pi == null)
        {
            Logs.LogW("[{0}] does not provide [{1}] event", inspected_object_type, p_action_desc.EventType);
        }
        else
        {
            // Create action
            INDBAction action_instance = p_action_desc.CreateActionInstance();
            if (action_instance != null)
            {
                var evt_container = pi.GetGetMethod(true).Invoke(p_object, null) as ActionsContainer;
                evt_container.AddAction(action_instance);
            }
        }
    }

    public class EventsContainerHelper
    {
        GameObject m_inspected_object;

        Dictionary<string, ActionsContainer> m_events = new Dictionary<string, ActionsContainer>();

        /// <summary>
        /// Maps each reflected event's type to its container once, so later changes on the object
        /// are not seen; two events with the same type make Dictionary.Add throw ArgumentException.
        /// </summary>
        public EventsContainerHelper(GameObject p_object)
        {
            m_inspected_object = p_object;

            List<ReflectionHelper.ObjectEventDesc> evts = ReflectionHelper.GetEventsExposedGameObject(p_object);

            foreach (ReflectionHelper.ObjectEventDesc evt in evts)
            {
                m_events.Add(evt.type, evt.container);
            }
        }


        public void AddAction(NDBActionDesc p_action_desc)
        {
            ActionsContainer evtContainer;
            if (m_events.TryGetValue(p_action_desc.EventType, out evtContainer))
            {
                INDBAction actionInstance = p_action_desc.CreateActionInstance();
                if (actionInstance != null)
                {
                    evtContainer.AddAction(actionInstance);
                }
            }
            else
            {
                // A missing event is logged with Logs.Log, not as a warning as in the static
                // AddAction.
                Logs.Log("[{0}] does not provide [{1}] event", m_inspected_object.name, p_action_desc.EventType);
            }
        }
    }
}

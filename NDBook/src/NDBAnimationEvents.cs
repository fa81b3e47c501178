/*
 * Exposes the animation events found in the clips under the object's root as named events, and
 * keeps action descriptions attached to them by event type. RefreshEventsList runs whenever the
 * event list is read: it asks a function registered with EditorConnector for each clip's events
 * and syncs the stored entries with them. At run time Unity calls ANIMATION_EVENT, the event
 * function these entries track, and it raises the matching entry's actions on the object's
 * NDBObject. InitializeComponentRuntime fills those entries from the stored descriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NDBAnimationEvents : MonoBehaviour, INDBEventsProvider
{
    [SerializeField]
    public List<NDBActionDesc> m_actions;

    [SerializeField]
    public List<AnimationEventEntry> m_events_list;

    /// <summary>
    /// One event found in the clips, keyed by the event's string parameter; the entry is itself a
    /// container of the actions to raise.
    /// </summary>
    [Serializable]
    public class AnimationEventEntry : ActionsContainer, IGraphObject, INDBEventDesc
    {
        // IGraphObject
        public string m_event_name;

        // INDBEventDesc
        public string m_event_type;

        public AnimationEventEntry(AnimationEvent p_anim_event)
        {
            m_event_type = p_anim_event.stringParameter;
            // For the stringParameter "Open", the type is "Open" and the name is "A:Open".
            m_event_name = string.Format("A:{0}", p_anim_event.stringParameter);
        }

        #region IGraphObject implementation

        public string EventName { get { return m_event_name; } }
        
        #endregion
        #region INDBEventDesc implementation

        public string EventType { get { return m_event_type; } }
        public string EventDescription { get { return "Animation event"; } }

        #endregion
    }

    #region INDBEventsProvider implementation

    IList<INDBEventDesc> INDBEventsProvider.ExposedEvents
    {
        get 
        {
            // Reading the list first resyncs it with the clips, and the result is a new list, so
            // changing the result leaves the stored entries alone.
            RefreshEventsList();

            List<INDBEventDesc> eventsList = new List<INDBEventDesc>();
            CurrentEvents.ForEach((ev) => { eventsList.Add(ev); });
            return eventsList;
        }
    }

    void INDBEventsProvider.AddAction(NDBActionDesc p_action_desc)
    {
        AttachedActions.Add(p_action_desc);
    }

    void INDBEventsProvider.RemoveAction(NDBActionDesc p_action_desc)
    {
        var actions = AttachedActions;
        // Matches by ActionId rather than by reference, and removes only the first match.
        int index = actions.FindIndex((a) => { return a.ActionId == p_action_desc.ActionId; });
        if (index >= 0)
        {
            actions.RemoveAt(index);
        }
        else
        {
            Logs.LogW("Try remove action that not exist within container");
        }
    }

    IList<NDBActionDesc> INDBEventsProvider.AttachedActions
    {
        get { return AttachedActions; }
    }

    #endregion


    List<NDBActionDesc> AttachedActions
    {
        get
        {
            // The list is created on first use because the serialized field may still be null.
            if (m_actions == null)
            {
                m_actions = new List<NDBActionDesc>();
            }
            return m_actions;
        }
    }

    List<AnimationEventEntry> CurrentEvents
    {
        get
        {
            if (m_events_list == null)
            {
                m_events_list = new List<AnimationEventEntry>();
            }
            return m_events_list;
        }
    }

    void RefreshEventsList()
    {
        const string call_GetClipEvents = "Editor.Animation.GetClipEvents";
        // Without the registered editor function, the stored list stays as it is.
        if (!EditorConnector.CallIsRegistered(call_GetClipEvents))
        {
            return;
        }

        Func<AnimationClip, AnimationEvent[]> GetClipEvents = (clip) =>
        {
            object call_result;
            EditorConnector.Call(call_GetClipEvents, clip, out call_result);
            return call_result as AnimationEvent[];
        };

        GameObject root = transform.root.gameObject;

        // The default clip of each Animation and every clip added to it; a clip met twice adds
        // nothing new below.
        List<AnimationClip> allClips = new List<AnimationClip>();
        foreach (Animation anim in root.GetComponentsInChildren<Animation>())
        {
            allClips.Add(anim.clip);
            foreach (AnimationState state in anim)
            {
                allClips.Add(state.clip);
            }
        }

        List<AnimationEvent> allExiststingEvents = new List<AnimationEvent>();
        foreach (AnimationClip clip in allClips)
        {
            if (clip == null)
            {
                continue;
            }

            foreach (AnimationEvent animEvent in GetClipEvents(clip))
            {
                // Only events whose function is ANIMATION_EVENT and whose string is not empty
                // count; all other events are ignored.
                if (animEvent.functionName != "ANIMATION_EVENT")
                    continue;

                if (string.IsNullOrEmpty(animEvent.stringParameter))
                    continue;

                allExiststingEvents.Add(animEvent);
            }
        }

        // remove
        
        Predicate<AnimationEventEntry> eventExists = (AnimationEventEntry ev) =>
        {
            var foundEvent = allExiststingEvents.Find((AnimationEvent animEvent) =>
            {
                return animEvent.stringParameter == ev.EventType;
            });

            return foundEvent != null;
        };
        
        // Entries whose type no longer appears in any clip are dropped, together with any actions
        // they hold.
        CurrentEvents.RemoveAll((AnimationEventEntry ev) =>
        {
            return !eventExists(ev);
        });
                

        // add
        
        foreach (AnimationEvent animEvent in allExiststingEvents)
        {
            // An entry is added only for a type not yet present, so several events with the same
            // string share one entry.
            var ev = CurrentEvents.Find((AnimationEventEntry testEv) =>
                                        {
                                            return testEv.EventType == animEvent.stringParameter;
                                        }
                                       );
            if (ev != null)
                continue;

            CurrentEvents.Add(new AnimationEventEntry(animEvent));
        }
    }

    void InitializeComponentRuntime()
    {
        // Each stored description is turned into an action instance and added to the entry with
        // the same event type; descriptions whose type has no entry are skipped.
        foreach (NDBActionDesc action in m_actions)
        {
            AnimationEventEntry ev = m_events_list.Find((eve) =>
            {
                return eve.EventType == action.EventType;
            });

            if (ev != null)
            {
                ev.AddAction(action.CreateActionInstance());
            }
        }
    }

    public void ANIMATION_EVENT(string p_event_name)
    {
        // Unity calls this for events whose function is ANIMATION_EVENT and passes the event's
        // string; a string with no entry does nothing.
        AnimationEventEntry ev = m_events_list.Find((eve) => { return eve.EventType == p_event_name; });
        if (ev != null)
        {
            // The NDBObject is looked up on each call and is null if the object has none.
            NDBObject basicObject = GetComponent<NDBObject>();
            ev.Raise(basicObject);
        }
    }
}

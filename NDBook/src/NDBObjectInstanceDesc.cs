/*
 * Serializable description of a placed object: its prefab, transform snapshot, a GUID kept as a
 * string, visibility flags, attached action descriptions and saved event descriptions. Through
 * INDBEventsProvider it lists the events that reflection finds on RuntimeInstance, reusing saved
 * EventDesc entries by name so their graph positions persist. It also adds and removes
 * NDBActionDesc entries in a lazily created actions list. This class and the nested EventDesc each
 * keep a graph position that IGraphObject.Position reads and writes directly.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

[System.Serializable]
public class NDBObjectInstanceDesc : IGraphObject, INDBEventsProvider
{
    [Serializable]
    public class EventDesc : IGraphObject, INDBEventDesc
    {
        public EventDesc()
        {

        }

        /// <summary>
        /// Copies only the three text fields; the graph position keeps its (-inf, -inf) default
        /// until IGraphObject.Position is set.
        /// </summary>
        public EventDesc(ReflectionHelper.ObjectEventDesc p_event_desc)
        {
            name = p_event_desc.name;
            description = p_event_desc.description;
            type = p_event_desc.type;
        }

        public Vector2 m_graph_object_position = new Vector2(float.NegativeInfinity, float.NegativeInfinity);

        public string name;
        public string type;
        public string description;

        #region IGraphObject implementation 
        Vector2 IGraphObject.Position
        {
            get
            {
                return m_graph_object_position;
            }
            set
            {
                m_graph_object_position = value;
            }
        }

        string INDBEventDesc.EventName
        {
            get
            {
                return name;
            }
        }


        string INDBEventDesc.EventType
        {
            get
            {
                return type;
            }
        }

        string INDBEventDesc.EventDescription
        {
            get
            {
                return description;
            }
        }
        #endregion
    }

    public GameObject prefab;
    public string instanceIdStr = String.Empty;
    public TransformState transformData;
    public List<NDBActionDesc> actions;
    /// <summary>
    /// Parses instanceIdStr on every read, so the string must already hold a GUID; the default
    /// empty string makes the Guid constructor throw FormatException.
    /// </summary>
    public Guid RuntimeId
    { 
        get
        {
            return new Guid(instanceIdStr);
        }
        set
        {
            instanceIdStr = value.ToString();
        }
    }


    public bool isVisible = true;
    public bool isState;

    public List<EventDesc> eventsDesc;

    [UnityEngine.SerializeField]
    public Vector2 m_graph_object_position = new Vector2(float.NegativeInfinity, float.NegativeInfinity);

    public GameObject RuntimeInstance;

    #region INDBEventsProvider implementation

    IList<INDBEventDesc> INDBEventsProvider.ExposedEvents
    {
        get
        {
            // Each read syncs the serialized eventsDesc with what reflection finds now, matching
            // by name: a found entry is reused, a missing one is created and appended, and entries
            // whose name is gone are removed. Example: saved [A, B] and reflected [B, C] return
            // [B, C], eventsDesc becomes [B, C], and B keeps its stored position.
            List<INDBEventDesc> result = new List<INDBEventDesc>();

            if(eventsDesc == null)
            {
                eventsDesc = new List<EventDesc>();
            }

            List<ReflectionHelper.ObjectEventDesc> exposedEvents = ReflectionHelper.GetEventsExposedGameObject(RuntimeInstance);
            
            foreach (ReflectionHelper.ObjectEventDesc eventDesc in exposedEvents)
            {
                // Search for already saved 
                EventDesc savedEventDesc = eventsDesc.Find(d => d.name == eventDesc.name);
                if (savedEventDesc == null)
                {
                    // if not found create new
                    savedEventDesc = new EventDesc(eventDesc);
                    eventsDesc.Add(savedEventDesc);
                }
                result.Add(savedEventDesc);
            }

            // Remove all events there are not exists
            eventsDesc.RemoveAll(
                e => 
                    {
                        return exposedEvents.Find(reflectedDesc => reflectedDesc.name == e.name) == null; 
                    });

            return result;
        }
    }

    void INDBEventsProvider.AddAction(NDBActionDesc p_action_desc)
    {
        GetAttachedActions().Add(p_action_desc);
    }

    void INDBEventsProvider.RemoveAction(NDBActionDesc p_action_desc)
    {
        List<NDBActionDesc> attachedActions = GetAttachedActions();
        // Matches by ActionId, not by reference, so another instance with the same id removes the
        // stored one; only the first match is removed.
        int idx = attachedActions.FindIndex(a => a.ActionId == p_action_desc.ActionId);
        if (idx >= 0)
        {
            attachedActions.RemoveAt(idx);
        }
        else
        {
            Logs.LogW("Try remove action that not exist within container");
        }
    }

    IList<NDBActionDesc> INDBEventsProvider.AttachedActions
    {
        get
        {
            return GetAttachedActions();
        }
    }

    #endregion

    #region IGraphObject implementation

    Vector2 IGraphObject.Position
    {
        get
        {
            return m_graph_object_position;
        }
        set
        {
            m_graph_object_position = value;
        }
    }

    #endregion

    /// <summary>
    /// Creating the list on demand lets AddAction, RemoveAction and AttachedActions work on one
    /// non-null list, the same one stored in actions.
    /// </summary>
    List<NDBActionDesc> GetAttachedActions()
    {
        if(actions == null)
        {
            actions = new List<NDBActionDesc>();
        }

        return actions;
    }

}

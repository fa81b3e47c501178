/*
 * Serializable holder that keeps a graph position and an in-memory list of actions, and runs each
 * action in insertion order against a host object when raised. Only the position is serialized, so
 * actions must be added again after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ActionsContainer : IGraphObject
{
    [NonSerialized]
    List<INDBAction> m_actions = new List<INDBAction>();

    #region IGraphObject implementation
    [SerializeField]
    public Vector2 m_graph_object_position = new Vector2(float.NegativeInfinity, float.NegativeInfinity);

    Vector2 IGraphObject.Position
    {
        get { return m_graph_object_position; }
        set { m_graph_object_position = value; }
    }
    #endregion
    

    public void AddAction(INDBAction p_action)
    {
        // The list can be null after loading, as Raise also expects, so it is created on the first
        // add.
        if (m_actions == null)
        {
            m_actions = new List<INDBAction>();
        }
        m_actions.Add(p_action);
    }

    internal void Raise(NDBObject p_host)
    {
        // The list is not serialized, so a loaded container that never got an action has none.
        if (m_actions == null)
        {
            return;
        }
        m_actions.ForEach((INDBAction action) =>
            {
                action.Do(p_host);
            });
    }
}

/*
 * Holds three serialized action containers, for activation, deactivation and creation, and exposes
 * them read-only. NDBObjectBase raises the first two on activity changes, and NDBManager raises
 * creation and activation once an object is created.
 */
using UnityEngine;

public class NDBObjectActions : MonoBehaviour
{
    // container for misc. actions activated by events
    [SerializeField]
    public ActionsContainer m_on_activated = new ActionsContainer();

    [SerializeField]
    public ActionsContainer m_on_deactivated = new ActionsContainer();

    [SerializeField]
    public ActionsContainer m_on_created = new ActionsContainer();

    public ActionsContainer OnActivated
    {
        get
        {
            return m_on_activated;
        }
    }

    public ActionsContainer OnDeactivated
    {
        get
        {
            return m_on_deactivated;
        }
    }

    public ActionsContainer OnCreated
    {
        get
        {
            return m_on_created;
        }
    }
}

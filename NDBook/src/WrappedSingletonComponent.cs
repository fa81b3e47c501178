/*
 * Host MonoBehaviour that relays Unity's Update, OnDisable and OnGUI to its wrapped singleton once
 * one is assigned.
 */
using UnityEngine;

public class WrappedSingletonComponent : MonoBehaviour
{
    private IMonoBehaviourWrappedSingleton m_singleton;

    public IMonoBehaviourWrappedSingleton Singleton { get { return m_singleton; } set { m_singleton = value; } }

    private void Update()
    {
        if (m_singleton != null)
        {
            m_singleton.Update();
        }
    }

    /// <summary>
    /// Unity calls OnDisable when the component is disabled or its object is destroyed, for example
    /// when a scene unloads.
    /// </summary>
    private void OnDisable()
    {
        if (m_singleton != null)
        {
            m_singleton.OnSceneUnloaded();
        }
    }

    private void OnGUI()
    {
        if (m_singleton != null)
        {
            m_singleton.OnGUI();
        }
    }
}

/*
 * A read-only flag attribute; MonoBehaviourSingleton reads DontDestroy to keep its instance across
 * scene loads.
 */
using System;

class DontDestroyOnLoadAttribute : Attribute {
    public DontDestroyOnLoadAttribute(bool p_dont_destroy) {
        m_dont_destroy_on_load = p_dont_destroy;
    }

    public bool DontDestroy {
        get { return m_dont_destroy_on_load; }
    }

    private bool m_dont_destroy_on_load;
}

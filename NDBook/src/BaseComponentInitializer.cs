/*
 * Base for per-component initializers. Prepare casts the component to T and stores it, and Start
 * and Reset pass that stored component to overridable hooks that do nothing by default, so Prepare
 * must come first or the hooks get null.
 */
using UnityEngine;

public class BaseComponentInitializer<T> : IComponentInitializer where T : Component
{
    T m_component;

    #region IComponentInitializer implementation
    void IComponentInitializer.Prepare(UnityEngine.Component p_component)
    {
        Inv.Ensure(p_component is T);
        m_component = p_component as T;
        OnPrepare(m_component);
    }

    void IComponentInitializer.Reset()
    {
        OnReset(m_component);
    }

    void IComponentInitializer.Start()
    {
        OnStart(m_component);
    }

    #endregion

    protected virtual void OnPrepare(T p_component) { }
    protected virtual void OnStart(T p_component) { }
    protected virtual void OnReset(T p_component) { }
}

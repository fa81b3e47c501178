/*
 * Holds a set of component initializers and runs Start or Reset on each in enumeration order; a
 * null set makes both calls do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectInitializationContext
{
    public GameObjectInitializationContext(IEnumerable<IComponentInitializer> p_initializers)
    {
        // The sequence is kept as given, so a lazy enumerable is walked afresh on each call.
        m_initializers = p_initializers;
    }

    public void Start()
    {
        if (m_initializers != null)
        {
            foreach (IComponentInitializer init in m_initializers)
            {
                init.Start();
            }
        }
    }

    public void Reset()
    {
        if (m_initializers != null)
        {
            foreach (IComponentInitializer init in m_initializers)
            {
                init.Reset();
            }
        }
    }

    IEnumerable<IComponentInitializer> m_initializers;
}

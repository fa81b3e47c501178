/*
 * Class attribute that names the component type an initializer class handles; a class may carry
 * only one, and subclasses do not inherit it.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class ComponentInitializerAttribute : Attribute
{
    public ComponentInitializerAttribute(Type p_component_type)
    {
        m_component_type = p_component_type;
    }

    Type m_component_type;
    public Type ComponentType { get { return m_component_type; } }
}

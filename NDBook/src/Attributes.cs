/*
 * Declares the markers that Events.InitializeSubscriber reads by reflection. One marks a method as
 * a handler with an event name, priority and unload flag, and the other gives a class a root that
 * is prefixed to handler names that were not renamed.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
internal class EventHandlerAttribute : System.Attribute
{
    public string EventName = string.Empty;
    /// <summary>
    /// Handlers are sorted in descending order, so a higher value is called first.
    /// </summary>
    public int Priority = 0;
    public bool DontUnload = false;
}

[AttributeUsage(AttributeTargets.Class)]
internal class EventHandlerRootAttribute : System.Attribute
{
    private string m_root_name;
    /// <summary>
    /// With an empty name, InitializeSubscriber uses the class name as the root.
    /// </summary>
    public EventHandlerRootAttribute()
    {
        m_root_name = string.Empty;
    }
    public EventHandlerRootAttribute(string p_root_name)
    {
        m_root_name = p_root_name;
    }
    public string Name { get { return m_root_name; } }
}

using UnityEngine;

/// <summary>
/// Base class for most singletons. Note that it isn't a MonoBehaviour so Unity methods
/// such as Awake() will not be called.
/// </summary>
public class Singleton<T> where T : new()
{
    private static T m_self;

    public static T I
    {
        get
        {
            // Not locked; two threads reaching this at once could each create an instance.
            if (m_self == null)
            {
                m_self = new T();
            }

            return m_self;
        }
    }

    public static T Self
    {
        get { return I; }
    }
}

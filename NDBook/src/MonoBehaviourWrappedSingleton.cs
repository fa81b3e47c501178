/*
 * Gives a plain, non-MonoBehaviour class T one lazily created instance per closed type, hosted by
 * its own GameObject so it still gets Unity callbacks. The first Self, Notify or Touch call
 * creates that GameObject and attaches a WrappedSingletonComponent, which relays Update, OnDisable
 * and OnGUI through the interface to the protected virtuals here. If T carries
 * DontDestroyOnLoadAttribute, the object is kept across scene loads. Touch then constructs T and
 * runs its OnCreated. The static fields are separate for each T.
 */
using UnityEngine;
using System;

public class MonoBehaviourWrappedSingleton<T> : IMonoBehaviourWrappedSingleton
    where T: IMonoBehaviourWrappedSingleton, new()
{
    private T m_singleton;
    private static T m_self;
    private static MonoBehaviour m_mono_behaviour;
    private static GameObject m_game_object = null;

    /// <summary>
    /// Explicit interface members let the host component call the protected overridables without
    /// making them public.
    /// </summary>
    void IMonoBehaviourWrappedSingleton.OnCreated() { OnCreated(); }
    void IMonoBehaviourWrappedSingleton.Update() { Update(); }
    void IMonoBehaviourWrappedSingleton.OnSceneUnloaded() { OnSceneUnloaded(); }
    void IMonoBehaviourWrappedSingleton.OnGUI() { OnGUI(); }

    public static T Self { get { return Touch(); } }

    public T Singleton
    {
        get { return m_singleton; }
        set { m_singleton = value; }
    }

    public static bool DontDestroy
    {
        get
        {
            bool dont_destroy = false;
            Attribute attribute = Attribute.GetCustomAttribute(typeof (T), typeof (DontDestroyOnLoadAttribute));
            if (attribute != null )
            {
                dont_destroy = (attribute as DontDestroyOnLoadAttribute).DontDestroy;
            }

            return dont_destroy;
        }
    }

    public static void Notify()
    {
        Touch();
    }

    protected static T Touch()
    {
        if (m_self == null)
        {
            Inv.Ensure(m_game_object == null);
            m_game_object = new GameObject(string.Format("Singleton of [{0}]", typeof(T)));
            WrappedSingletonComponent wsc = m_game_object.AddComponent<WrappedSingletonComponent>();
            m_mono_behaviour = wsc;

            if (DontDestroy)
            {
                GameObject.DontDestroyOnLoad(m_game_object);
            }

            // gameObject and monoBehaviour are already set at this point, so an OnCreated override
            // can use them. The component only receives the instance afterwards, so no relayed
            // callback reaches T before OnCreated.
            m_self = new T();
            m_self.OnCreated();

            wsc.Singleton = m_self;
        }

        return m_self;
    }

    protected GameObject gameObject { get { return m_game_object; } }
    protected MonoBehaviour monoBehaviour { get { return m_mono_behaviour; } }

    protected virtual void OnCreated() { }
    protected virtual void Update() { }
    protected virtual void OnSceneUnloaded() { }
    protected virtual void OnGUI() { }
}

using UnityEngine;
using System;
using System.Reflection;

// базовый класс для синглтонов
public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour {
    /// <summary>
    /// Null until CheckAutoCreate first reads the attribute, then cached, so the lookup runs at
    /// most once per T.
    /// </summary>
    private static bool? autoCreate;
    private static T self;

    static MonoBehaviourSingleton() {
    }

    private void Awake() {
        if (MonoBehaviourSingleton<T>.self != null) {
            //  если очевидно задублировали синглтон - деактивируем объект и выходим
            this.gameObject.active = false;
            return;
        }
        // The cast gives null when this component is not a T, which leaves the slot empty.
        MonoBehaviourSingleton<T>.self = this as T;
        if (DontDestroy) {
            DontDestroyOnLoad(this);
        }
        OnCreated();
    }

    public static bool Is {
        get {
           return MonoBehaviourSingleton<T>.self != null;
        }
    }

    public static T I {
        get {
            return MonoBehaviourSingleton<T>.self;
        }
    }

    public static T Self {
        get {
            CheckAutoCreate();
            // Throws when no instance exists and auto-creation did not produce one.
            Inv.Ensure(MonoBehaviourSingleton<T>.self != null, "MonoBehaviourSingleton of [{0}] not inited - add GameObject with [{0}] to scene", typeof(T));
            return MonoBehaviourSingleton<T>.self;
        }
    }

    public bool DontDestroy {
        get {
            bool dont_destroy = false;
            // Read on every call; a type without the attribute counts as false.
            var attr = Attribute.GetCustomAttribute(typeof(T), typeof(DontDestroyOnLoadAttribute));;
            if (attr != null) {
                dont_destroy = (attr as DontDestroyOnLoadAttribute).DontDestroy;
            }
            return dont_destroy;
        }
    }

    private static void CheckAutoCreate() {
        bool autoCreateDefValue = true;
        // After the first lookup, later calls create nothing, even if the instance was cleared.
        if (MonoBehaviourSingleton<T>.self == null) {
            if (!autoCreate.HasValue) {
                var attr = Attribute.GetCustomAttribute(typeof(T), typeof(AutoCreateGameObjectAttribute));
                autoCreate = (attr != null) ? (attr as AutoCreateGameObjectAttribute).AutoCreate : false;
                if (autoCreate == autoCreateDefValue && autoCreate != null){
                    // For example, T named AudioManager gives an object named
                    // "_Singleton_AudioManager".
                    var managersObj = new GameObject(string.Format("_Singleton_{0}", typeof(T).Name));
                    MonoBehaviourSingleton<T>.self = managersObj.AddComponent<T>();
                }
            }
        }
    }

    private void OnDisable() {
        // The hook runs before the slot is cleared, so it can still reach the instance.
        OnSceneUnloaded();
        if (!DontDestroy) {
            MonoBehaviourSingleton<T>.self = null;
        }
    }

    protected virtual void OnCreated() { }
    protected virtual void OnSceneUnloaded() { }
}

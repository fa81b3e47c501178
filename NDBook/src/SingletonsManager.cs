/*
 * Forces creation of the auto singletons at startup by invoking Touch on each
 * MonoBehaviourWrappedSingleton<> subclass found in this class's assembly.
 */
using System.Reflection;
using UnityEngine;

/// <summary>
/// Put this manager onto the startup scene to enable autocreation for all singleton-based monobehaviours
/// </summary>
public class SingletonsManager : MonoBehaviour
{
    private void Awake()
    {
        InitializeAutoSingletons();
    }

    private void InitializeAutoSingletons()
    {
        Assembly current_assembly = Assembly.GetCallingAssembly();
        foreach(System.Type type in current_assembly.GetTypes())
        {
            System.Type base_type = type.BaseType;
            if (base_type == null) continue;
            if (!base_type.IsGenericType) continue;
            // Only direct subclasses match. A type deriving from such a subclass has a different
            // base type and is skipped.
            if (base_type.GetGenericTypeDefinition() != typeof (MonoBehaviourWrappedSingleton<>)) continue;

            // FlattenHierarchy is needed because Touch is a protected static member declared on
            // the generic base, not on the type itself.
            MethodInfo method_touch = type.GetMethod("Touch", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            method_touch.Invoke(null, null);
        }
    }
}

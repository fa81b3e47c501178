/*
 * Static helpers for looking up or adding components on a GameObject and for walking the scene's
 * transform tree.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public static class Utils
{
    public static T CastAnyComponent<T>(GameObject p_gameObject) where T : class
    {
        var components = p_gameObject.GetComponents<Component>();
        foreach (Component component in components)
        {
            // The is test accepts interfaces and base classes, so the first component in
            // GetComponents order that is a T is returned, or null when none is.
            if (component is T)
            {
                return component as T;
            }
        }

        return null;
    }

    public static T GetOrAddcomponent<T>(this GameObject p_gameobject) where T : Component
    {
        T comp = p_gameobject.GetComponent<T>();
        if (comp == null)
        {
            comp = p_gameobject.AddComponent<T>();
        }

        return comp;
    }

    public static void ProcessTransformHierarchy(Transform p_root, Action<GameObject> p_action)
    {
        // Visits depth first, each object before its children, with one recursion per level.
        p_action(p_root.gameObject);

        for (int i = 0; i < p_root.GetChildCount(); ++i)
        {
            ProcessTransformHierarchy( p_root.GetChild(i), p_action);
        }
    }

    public static List<GameObject> CollectCurrentTopLevelObjects()
    {
        var objects = new List<GameObject>();
        // FindObjectsOfType returns only active objects, so inactive roots are not listed; the
        // roots kept are those with no parent.
        foreach (Transform root in GameObject.FindObjectsOfType( typeof(Transform) ))
        {
            if (root.parent == null)
            {
                objects.Add(root.gameObject);
            }
        }

        return objects;
    }

    public static WWW RequestWWWAssetBundle(string p_url, int p_cache_version)
    {
        return new WWW(p_url);
    }
}

using System;
using UnityEngine;

/// <summary>
/// Helpers that act on the page being shown and on its objects.
/// </summary>
public static class GameUtils
{
    /// <summary>
    /// Plays the object's legacy animation: the named clip, or the default clip when the name is
    /// empty. An object without Animation is left alone.
    /// </summary>
    public static void PlayObjectAnimation(GameObject p_object, string p_animation_name)
    {
        Animation anim = p_object.GetComponent<Animation>();
        if (anim == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(p_animation_name))
        {
            anim.Play();
        }
        else
        {
            anim.Play(p_animation_name);
        }
    }

    /// <summary>
    /// The page being shown; null when there is none.
    /// </summary>
    public static NDBPage GetActivePage()
    {
        return UnityEngine.Object.FindObjectOfType(typeof(NDBPage)) as NDBPage;
    }

    public static void SendPageUnityMessage(NDBPage p_page, string p_method)
    {
        SendPageUnityMessage(p_page, p_method, null);
    }

    /// <summary>
    /// Sends a Unity message to every object of the page: its PageRoot when it has one, else its own
    /// hierarchy and the objects its NDBObjects built, which stay outside it. No receiver is required.
    /// </summary>
    public static void SendPageUnityMessage(NDBPage p_page, string p_method, object p_value)
    {
        if (p_page == null)
        {
            return;
        }

        GameObject root = p_page.PageRoot != null ? p_page.PageRoot : p_page.gameObject;
        Action<GameObject> send = null;
        send = (GameObject top) => Utils.ProcessTransformHierarchy(top.transform, (GameObject o) =>
        {
            o.SendMessage(p_method, p_value, SendMessageOptions.DontRequireReceiver);
            NDBObject ndb_object = o.GetComponent<NDBObject>();
            if (p_page.PageRoot == null && ndb_object != null && ndb_object.ChildrenInstances != null)
                ndb_object.ChildrenInstances.ForEach(send);
        });
        send(root);
    }

    public static void ForEachComponent<T>(GameObject p_root, Action<T> p_action) where T : Component
    {
        Utils.ProcessTransformHierarchy(p_root.transform, (GameObject o) =>
        {
            foreach (T component in o.GetComponents<T>())
            {
                p_action(component);
            }
        });
    }
}

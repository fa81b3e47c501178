/*
 * Adds the parent and child links and the activity handling shared by book objects. Setting
 * IsActive applies the new state to the instantiated children and then to the object itself,
 * raising that object's OnActivated or OnDeactivated only when its state changes. DisplayRect maps
 * a PackedSprite's corners to a screen rectangle.
 */
using System.Collections.Generic;
using UnityEngine;

public class NDBObjectBase : NDBObjectActions
{
    /// <summary>
    /// Live child objects, kept index-for-index with NDBObject.Children.
    /// </summary>
    public List<GameObject> ChildrenInstances;
    public GameObject ParentInstance;

    public Rect DisplayRect
    {
        get
        {
            PackedSprite sprite = GetComponent<PackedSprite>();

            if (sprite != null)
            {
                Vector3 topLeft = Camera.main.WorldToScreenPoint(sprite.TopLeft + transform.position);
                Vector3 bottomRight = Camera.main.WorldToScreenPoint(sprite.BottomRight + transform.position);

                // Screen points have their origin at the bottom left, so y is flipped against
                // Screen.height. For example, with a height of 768, a corner at y 700 becomes 68.
                return Rect.MinMaxRect(topLeft.x, Screen.height - topLeft.y, bottomRight.x, Screen.height - bottomRight.y);
            }

            // Objects without a PackedSprite report an empty rectangle.
            return new Rect();
        }
    }
    
    private static void ActivateAllRenderers(GameObject p_game_object, bool p_is_active)
    {
        var renderers = p_game_object.GetComponents<Renderer>();

        foreach (Renderer r in renderers)
            r.enabled = p_is_active;

        for (int ch = 0; ch < p_game_object.transform.GetChildCount(); ch++)
        {
            ActivateAllRenderers(p_game_object.transform.GetChild(ch).gameObject, p_is_active);
        }
    }

    protected void ForceSetActive(bool p_is_active, bool p_raise_events)
    {
        // Children are updated before the early return, so a child whose state differs from this
        // object's is still brought into line. Child events are raised before this object's own
        // event.
        foreach (GameObject child in ChildrenInstances)
            child.GetComponent<NDBObjectBase>().ForceSetActive(p_is_active, p_raise_events);

        if (IsActive == p_is_active)
            return;
            
        // SetActiveRecursively also switches every transform descendant, including ones that have
        // no NDBObject.
        gameObject.SetActiveRecursively(p_is_active);
        
        if (p_raise_events)
        {
            if (p_is_active)
                OnActivated.Raise(this as NDBObject);
            else
                OnDeactivated.Raise(this as NDBObject);
        }
    }

    public bool IsActive
    {
        get
        {
            bool active = false;
            // Unity's overloaded comparison makes a destroyed component equal null. Together with
            // the caught MissingReferenceException, this makes a destroyed object report inactive.
            if (this != null)
            {
                try
                {
                    active = gameObject.active;
                }
                catch(MissingReferenceException)
                {
                    active = false;
                }
            }

            return active;
        }
        set
        {
            // Assigning IsActive always raises the activation events when the state changes.
            ForceSetActive(value, true);
        }
    }
}

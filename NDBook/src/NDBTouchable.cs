/*
 * Makes an object touchable. On start, if neither the object nor its children have a collider, it
 * adds a box collider sized to the object's bounds. RaiseTouched plays the named animation when
 * asked, sends Touched to the object's components, then raises OnTouch on its NDBObject if one
 * exists.
 */
using UnityEngine;

public class NDBTouchable : MonoBehaviour
{
    [SerializeField]
    ActionsContainer m_on_touch = new ActionsContainer();
    public ActionsContainer OnTouch
    {
        get { return m_on_touch; }
    }

    public bool PlayAnimation = true;
    public bool PlaySound = true;
    public string AnimationName = string.Empty;
    public string SoundName = string.Empty;

    void Start()
    {
        bool colliderExists = (gameObject.GetComponentsInChildren<Collider>().Length > 0);
        if (!colliderExists)
            SetupDefaultCollider();
    }
    
    void SetupDefaultCollider()
    {
        Bounds bounds = BoundsEvaluator.GetBounds(gameObject);
        // fix for case bounds.z == 0
        if (bounds.extents.z < 0.05f)
        {
            Vector3 extents = bounds.extents;
            extents.z = 0.1f;
            bounds.extents = extents;
        }
        BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
        // The world bounds are taken into the object's own space, where the collider's values
        // are, as the box that holds them there; this follows rotation and scale.
        Matrix4x4 to_local = transform.worldToLocalMatrix;
        Vector3 local_extents = Vector3.zero;
        for (int i = 0; i < 3; ++i)
        {
            // Each local half-size is the sum of the absolute matrix entries times the world
            // half-sizes; a cube of half-size 1 rotated 45 degrees about z gets about 1.41 on x
            // and on y.
            local_extents[i] = Mathf.Abs(to_local[i, 0]) * bounds.extents.x + Mathf.Abs(to_local[i, 1]) * bounds.extents.y + Mathf.Abs(to_local[i, 2]) * bounds.extents.z;
        }
        boxCollider.extents = local_extents;
        boxCollider.center = to_local.MultiplyPoint(bounds.center);
    }

    public void RaiseTouched()
    {
        DoTouchActions();

        // raise events
        NDBObject ndbObject = GetComponent<NDBObject>();
        if (ndbObject != null)
        {
            OnTouch.Raise(ndbObject);
        }
    }

    void DoTouchActions()
    {
        if (PlayAnimation)
        {
            GameUtils.PlayObjectAnimation(gameObject, AnimationName);
        }

        // Touched reaches NDBSimpleMotion and NDBSoundsHost, which start when their PlayOnTouch is
        // set.
        SendMessage("Touched", SendMessageOptions.DontRequireReceiver);
    }
}

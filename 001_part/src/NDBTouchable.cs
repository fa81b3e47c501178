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

    /// <summary>
    /// Adds a box collider only when neither this object nor any child already has one.
    /// </summary>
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
        boxCollider.extents = bounds.extents;
        // The center is made relative to the position; this ignores rotation and scale.
        boxCollider.center = bounds.center - transform.position;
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

        // Other components on the object, such as the motion and sound hosts, react through their
        // Touched methods.
        SendMessage("Touched", SendMessageOptions.DontRequireReceiver);
    }
}

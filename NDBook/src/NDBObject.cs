/*
 * A node in the book's object graph. Children holds serialized child descriptions (prefab, runtime
 * id, state and visibility flags, local transform, actions), and ChildrenInstances holds the live
 * objects at the same indices; most methods rely on that pairing. A parentless object instantiates
 * its children on Awake, links them to itself and lays out the subtree under the page root. On the
 * first page start, stored actions are wired into event containers and the object is announced to
 * NDBManager. Children flagged as states form a state machine, and the editing methods keep child
 * transforms and lists in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NDBObject : NDBObjectBase, IGraphObject, INDBEventsProvider
{
    /// <summary>
    /// Wraps a reflected event description for the graph and event interfaces. Its position reads
    /// and writes the container's graph position, so all events of one container share it.
    /// </summary>
    private class EventDesc : IGraphObject, INDBEventDesc
    {
        private ReflectionHelper.ObjectEventDesc m_event_desc;

        public EventDesc(ReflectionHelper.ObjectEventDesc p_event_desc)
        {
            m_event_desc = p_event_desc;
        }

        #region IGraphObject implementation
        Vector2 IGraphObject.Position
        {
            get
            {
                return ((IGraphObject)m_event_desc.container).Position;
            }
            set
            {
                ((IGraphObject)m_event_desc.container).Position = value;
            }
        }
        #endregion

        #region INDBEventDesc implementation
        string INDBEventDesc.EventName
        {
            get
            {
                return m_event_desc.name;
            }
        }

        string INDBEventDesc.EventType
        {
            get
            {
                return m_event_desc.type;
            }
        }
        
        string INDBEventDesc.EventDescription
        {
            get
            {
                return m_event_desc.description;
            }
        }
        #endregion
    }

    // ** INDBEventsProvider
    IList<INDBEventDesc> INDBEventsProvider.ExposedEvents
    {
        // A new list is built on each read: first the events found on this game object's scripts,
        // then each attached provider's events, skipping providers that return null.
        get
        {
            List<INDBEventDesc> eventsList = new List<INDBEventDesc>();

            var events_from_gameobject_scripts = ReflectionHelper.GetEventsExposedGameObject(gameObject);
            foreach (ReflectionHelper.ObjectEventDesc event_desc in events_from_gameobject_scripts)
                eventsList.Add(new EventDesc(event_desc));

            List<INDBEventsProvider> proivders = GetAttachedProviders();

            // Attached providers exclude NDBObject itself, so this getter does not call itself.
            proivders.ForEach(provider => { IList<INDBEventDesc> providerEvents = provider.ExposedEvents; if (providerEvents != null) eventsList.AddRange(providerEvents); });

            return eventsList;
        }
    }

    /// <summary>
    /// When a script on this object exposes the event type, the action is stored in this object's
    /// Actions, created if needed, and the search stops. Otherwise it goes to the first attached
    /// provider exposing that type. With no match at all, it is only logged and dropped.
    /// </summary>
    void INDBEventsProvider.AddAction(NDBActionDesc p_action_desc)
	{
        bool action_connected_locally = false;

        foreach (ReflectionHelper.ObjectEventDesc ed in ReflectionHelper.GetEventsExposedGameObject(gameObject))
		{
            if (ed.type == p_action_desc.EventType)
			{
                action_connected_locally = true;
                GetAttachedActions().Add(p_action_desc);
				break;
			}
		}

        if (!action_connected_locally)
        {
            var provider = GetProviderOfEvent(p_action_desc.EventType);

            if (provider != null)
                provider.AddAction(p_action_desc);
            else
                Logs.LogW("There is no provider for [{0}] event", p_action_desc.EventType);
        }
	}

	/// <summary>
	/// The lookup order is reversed from AddAction: a provider exposing the type is asked first,
	/// and only when there is none is the local list searched by ActionId. Only the first matching
	/// action is removed.
	/// </summary>
	void INDBEventsProvider.RemoveAction(NDBActionDesc p_action_desc)
	{
        var provider = GetProviderOfEvent(p_action_desc.EventType);

        if (provider != null)
            provider.RemoveAction(p_action_desc);
        else
        {
            var actions_list = GetAttachedActions();

            int remove_index = actions_list.FindIndex(a => a.ActionId == p_action_desc.ActionId);
            if (remove_index >= 0)
                actions_list.RemoveAt(remove_index);
            else
                Logs.LogW("Try remove action that not exist within container");
        }
	}

	/// <summary>
	/// With no attached providers the stored Actions list itself is returned, so callers share it.
	/// Otherwise a new list holds this object's actions followed by each provider's actions.
	/// </summary>
	IList<NDBActionDesc> INDBEventsProvider.AttachedActions
	{
        get 
        {
            var attached_providers = GetAttachedProviders();

            if (attached_providers.Count == 0)
                return Actions;

            var actions = new List<NDBActionDesc>(Actions);
            foreach (var provider in GetAttachedProviders())
                actions.AddRange(provider.AttachedActions);

            return actions;
        }
	}
    // **
    
    // ** IGraphObject
    Vector2 IGraphObject.Position
    {
        get
        {
            return m_graph_object_position;
        }
        set
        {
            m_graph_object_position = value;
        }
    }
    // **
    
    public Guid RuntimeId
    {
        // The parent finds this object among its ChildrenInstances by this id; it is Guid.Empty
        // once the object has been detached by RemoveChildObject.
        get
        {
            return runtimeId.Id;
        }
        set
        {
            runtimeId.Id = value;
        }
    }

    /// <summary>
    /// Serialized child descriptions, kept index-for-index with ChildrenInstances.
    /// </summary>
    public List<NDBObjectInstanceDesc> Children;
    public List<NDBActionDesc> Actions;
    /// <summary>
    /// Runtime id of the state child that starts active; when this is null, Guid.Empty is used
    /// instead.
    /// </summary>
    public NDBRuntimeId DefaultState;

    private bool m_is_excluded_from_initialization = false;
    /// <summary>
    /// Makes sure InitializeRuntime runs only on the first page start, so actions are not wired
    /// twice.
    /// </summary>
    private bool m_already_initialized = false;
    /// <summary>
    /// Built in Awake; started on each page start and reset on each page stop.
    /// </summary>
    private GameObjectInitializationContext m_intialization_context = null;
    public NDBRuntimeId runtimeId = new NDBRuntimeId();
    /// <summary>
    /// The transform as last applied or recorded; UpdateEditedState compares against it to detect
    /// edits.
    /// </summary>
    public TransformState m_prev_transform = new TransformState();
    [SerializeField]
    public Vector2 m_graph_object_position = new Vector2(Single.NegativeInfinity, Single.NegativeInfinity);

    public bool IsState
    {
        get
        {
            bool dummy = false;
            // False for an object without a parent; otherwise the parent's descriptor for this
            // runtime id decides.
            return ParentInstance != null && ParentInstance.GetComponent<NDBObject>().ChildIsState(RuntimeId, out dummy);
        }
    }

    public GameObject GetChild(Guid p_runtime_id)
    {
        // A linear search by runtime id; when nothing matches, a warning is logged and null is
        // returned.
        GameObject instance = ChildrenInstances.Find(c => c.GetComponent<NDBObject>().RuntimeId == p_runtime_id);

        if (instance == null)
            Logs.LogW("There is no child with runtime id [{0}] within [{1}]", p_runtime_id, gameObject);

        return instance;
    }

    public GameObject ResolveInstance(NDBInstanceId p_instance_id)
    {
        if (p_instance_id == null)
            return null;

        var resolved_object = p_instance_id.Resolve(this);

        return resolved_object == null ? null : resolved_object.gameObject;
    }
    
    /// <summary>
    /// Returns the descriptor's isState flag. The out value is the instance's activity only for
    /// states and false otherwise. Both a missing instance and a missing descriptor give false.
    /// </summary>
    public bool ChildIsState(Guid p_runtime_id, out bool p_is_active)
    {
        p_is_active = false;

        GameObject instance = GetChild(p_runtime_id);
        if (instance == null)
            return false;

        NDBObjectInstanceDesc instance_desc = Children.Find(c => c.RuntimeId == p_runtime_id);
        if (instance_desc == null)
            return false;

        if (instance_desc.isState)
            p_is_active = instance.GetComponent<NDBObject>().IsActive;

        return instance_desc.isState;
    }

    void OnEnable()
    {
        // Ensures an EventsAutoSubscriber is present each time the object is enabled.
        Utils.GetOrAddcomponent<EventsAutoSubscriber>(gameObject);
    }

    void OnDestroy()
    {
    }

    private void Awake()
    {
        // The context is gathered for every object, including those deactivated just below.
        m_intialization_context = NDBManager.GetInitializationContext(gameObject);

        // An object whose ParentInstance is already set when it wakes deactivates itself and its
        // whole hierarchy and builds no graph of its own.
        if( ParentInstance != null)
        {
            this.gameObject.SetActiveRecursively(false);
            return;
        }
        
        // Children are created with Object.Instantiate here; callers of InitializeGraph can pass
        // another creation function.
        InitializeGraph(prefab => Instantiate(prefab) as GameObject);
        
        if(ParentInstance == null)
        {
            NDBPage page = GetComponent<NDBPage>();

            // The page root is prepared first because InitializeLayout reparents this object under
            // it.
            if(page != null)
                page.InitializePageRoot();

            InitializeLayout();
        }
    }

    private void OnPageStarted()
    {
        // Runtime wiring happens once, but the initialization context is restarted on every page
        // start.
        if (!m_already_initialized)
        {
            InitializeRuntime();
            m_already_initialized = true;
        }
        
        if (m_intialization_context != null)
            m_intialization_context.Start();
    }

    public void OnPageStoped()
    {
        if (m_intialization_context != null)
            m_intialization_context.Reset();
    }
    
        
    /// <summary>
    /// Reparents this object under the page root, if there is one, and then places each child in
    /// world space. The placement is this object's local-to-world matrix times the child's stored
    /// local matrix, and each child then lays out its own children. For example, a parent at
    /// (10,0,0) with no rotation or scaling puts a child stored at local (1,0,0) at (11,0,0).
    /// </summary>
    public void InitializeLayout()
    {
        GameObject root = GetPageRoot();
        if(root != null)
           transform.parent = root.transform;
        
        // The matrix is read after reparenting, so the placement is based on the object's
        // transform under its new parent.
        var local_to_world = transform.localToWorldMatrix;
        for (int i = 0; i < ChildrenInstances.Count; i++)
        {
            NDBObjectInstanceDesc child_desc = Children[i];
            GameObject child = ChildrenInstances[i];

            TransformState new_child_tr = new TransformState(local_to_world * child_desc.transformData.matrix);

            child.transform.position   = new_child_tr.position;
            child.transform.rotation   = new_child_tr.rotation;
            child.transform.localScale = new_child_tr.scale;            

            child.GetComponent<NDBObject>().InitializeLayout(); 
        }
    }

    /// <summary>
    /// Descriptors whose prefab is null or has been destroyed are removed from the serialized list
    /// for good before instantiation. With no children left, ChildrenInstances stays cleared, or
    /// stays null if it already was.
    /// </summary>
    public void InitializeGraph(Func<GameObject, GameObject> p_instantiate_func)
    {
        if(ChildrenInstances != null)
            ChildrenInstances.Clear();

        if(Children != null)
            Children.RemoveAll(desc => desc == null || desc.prefab == null);

        if (Children != null && Children.Count > 0)
        {
            Guid default_state_id = DefaultState != null ? DefaultState.Id : Guid.Empty;
            ChildrenInstances = new List<GameObject>(Children.Count);
            
            for (int i = 0; i < Children.Count; ++i)
            {
                NDBObjectInstanceDesc child_desc = Children[i];
                GameObject child_runtime_instance = ActivatePrefab(child_desc.prefab, p_instantiate_func);
                
                // The descriptor keeps a reference to its live instance.
                child_desc.RuntimeInstance = child_runtime_instance;

                NDBObject child_ndb_obj = child_runtime_instance.GetComponent<NDBObject>();
                // The id and parent link are set only after Instantiate has returned, so the
                // child's own Awake ran with whatever ParentInstance its prefab carried.
                child_ndb_obj.RuntimeId = child_desc.RuntimeId;
                child_ndb_obj.ParentInstance = gameObject;

                // A hidden child is deactivated whether or not it is a state. A visible state is
                // active only when its id equals the default state's, and other visible children
                // stay as instantiated. No events are raised during construction.
                if (!child_desc.isVisible)
                    child_ndb_obj.ForceSetActive(false, false);
                else if(child_desc.isState)
                    child_ndb_obj.ForceSetActive(child_ndb_obj.RuntimeId == default_state_id, false);

                ChildrenInstances.Add(child_runtime_instance);
            }
        }
    }

    /// <summary>
    /// Depth-first: children are removed before the object itself, using the destroy function the
    /// caller supplies.
    /// </summary>
    public void RemoveFromScene(Action<GameObject> p_destroy_func)
    {
        foreach (GameObject child in ChildrenInstances)
        {
            if(child != null)
                child.GetComponent<NDBObject>().RemoveFromScene(p_destroy_func);
        }

        p_destroy_func(gameObject);
    }

    public static GameObject ActivatePrefab(GameObject p_prefab, Func<GameObject, GameObject> p_instantiate_func)
    {
        return p_instantiate_func(p_prefab);
    }

    /// <summary>
    /// This object's actions are wired into its own event container, and each child's descriptor
    /// actions into that child's instance, matched by index. After that, every script on this
    /// object gets InitializeComponentRuntime, and the ObjectCreated event makes NDBManager queue
    /// the object.
    /// </summary>
    private void InitializeRuntime()
    {
        var events_helper = new NDBUtils.EventsContainerHelper(gameObject);
        foreach (var action_desc in Actions)
        {
            events_helper.AddAction(action_desc);
        }

        for (int i = 0; i < Children.Count; i++)
        {
            var child_helper = new NDBUtils.EventsContainerHelper(ChildrenInstances[i]);

            foreach (var child_action_desc in Children[i].actions)
            {
                child_helper.AddAction(child_action_desc);
            }
        }
        
        SendMessage("InitializeComponentRuntime", null, SendMessageOptions.DontRequireReceiver);
        Events.Self.Send<NDBObject>("NDBook.Sys.ObjectCreated", this);
    }

    /// <summary>
    /// The new child gets a fresh runtime id and an empty action list. It is appended to both lists
    /// so the indices stay paired, and the descriptor is returned to the caller.
    /// </summary>
    public NDBObjectInstanceDesc AddChildObject(GameObject p_prefab, GameObject p_instance, bool p_as_state)
    {
        NDBObject instance_obj = p_instance.GetComponent<NDBObject>();

        NDBObjectInstanceDesc instance_desc = new NDBObjectInstanceDesc 
        { 
              prefab = p_prefab 
            , actions = new List<NDBActionDesc>() 
        };

        Guid runtime_guid = Guid.NewGuid();

        instance_desc.RuntimeId = runtime_guid;
        instance_desc.isState = p_as_state;
        instance_desc.RuntimeInstance = p_instance;

        ChildrenInstances.Add(p_instance);
        Children.Add(instance_desc);

        instance_obj.RuntimeId = runtime_guid;
        instance_obj.ParentInstance = gameObject;

        return instance_desc;
    }

    /// <summary>
    /// The child is found by runtime id and unlinked: its id and parent are cleared, and it keeps
    /// the actions stored in its descriptor as its own Actions. Both lists lose the same index, and
    /// the instance itself is not destroyed.
    /// </summary>
    public void RemoveChildObject(GameObject p_instance)
    {
        var childGuid = p_instance.GetComponent<NDBObject>().RuntimeId;

        int childindex = ChildrenInstances.FindIndex(child => child.GetComponent<NDBObject>().RuntimeId == childGuid);
        if (childindex < 0)
        {
            Logs.LogW("Can't remove child object [{0}] from [{1}], because it currently isn't child", p_instance, gameObject);
            return;
        }

        NDBObject child_obj = p_instance.GetComponent<NDBObject>();
        child_obj.RuntimeId = Guid.Empty;
        child_obj.ParentInstance = null;

        child_obj.Actions = Children[childindex].actions;

        Children.RemoveAt(childindex);
        ChildrenInstances.RemoveAt(childindex);

    }

    /// <summary>
    /// Drops descriptors whose instance has been destroyed, calling the callback with each dropped
    /// runtime id, and then drops the dead instances. Afterwards, an object that still has a
    /// runtime id but whose parent is gone removes itself and its subtree.
    /// </summary>
    public void RefreshSomethingRemoved(Action<GameObject> p_destroy_func, Action<Guid> childRemovedCallback)
    {
        List<Guid> removedChildren = null;

        for (int i = 0; i < ChildrenInstances.Count; ++i)
        {
            if (ChildrenInstances[i] == null)
            {
                if (removedChildren == null)
                    removedChildren = new List<Guid>();

                // The descriptor at the same index as the dead instance provides its runtime id.
                removedChildren.Add(Children[i].RuntimeId);

                continue;
            }
        }

        if (removedChildren != null)
        {
            Children.RemoveAll(desc => 
                                       {
                                           bool removed = removedChildren.Contains(desc.RuntimeId);

                                           if (removed && childRemovedCallback != null)
                                               childRemovedCallback(desc.RuntimeId);

                                           return removed;
                                       });

            ChildrenInstances.RemoveAll(c => c == null);
        }

        // A detached child has Guid.Empty as its id, so only objects whose parent was destroyed
        // while still linked are removed here.
        bool hasNoParentAnyMore = RuntimeId != Guid.Empty && ParentInstance == null;

        if (hasNoParentAnyMore)
        {
            RemoveFromScene(p_destroy_func);
        }
    }

    // ** State machine

    private List<NDBObject> States
    {
        get
        {
            List<NDBObject> states_list = new List<NDBObject>();

            for (int i = 0; i < Children.Count; ++i)
            {
                if (Children[i].isState)
                    states_list.Add(ChildrenInstances[i].GetComponent<NDBObject>());
            }

            return states_list;
        }
    }

    /// <summary>
    /// The first active state is deactivated unless it is already the target, in which case nothing
    /// happens; then the target is activated, and both steps raise events. For an unknown id the
    /// current state is deactivated and none is activated.
    /// </summary>
    public void ActivateState(Guid p_state_id)
    {
        List<NDBObject> states_list = States;

        NDBObject current_state = states_list.Find(c => c.IsActive);
        if (current_state != null)
        {
            if (current_state.RuntimeId == p_state_id)
                return;

            current_state.IsActive = false;
        }

        NDBObject newState = States.Find(c => c.RuntimeId == p_state_id);
        if (newState != null)
            newState.IsActive = true;
    }

    /// <summary>
    /// True only when this object is a state of its parent and is active.
    /// </summary>
    public bool IsActiveState
    {
        get
        {
            bool active = false;
            if (ParentInstance != null)
            {
                ParentInstance.GetComponent<NDBObject>().ChildIsState(RuntimeId, out active);
            }

            return active;
        }
    }

    public void ActivateThisState()
    {
        // Precondition: the object must be a state with a parent; Inv.Ensure enforces it before
        // the parent is used.
        Inv.Ensure(this.IsState, "ActivateThisState can be called only on object that marked as IsState and have parent");
        ParentInstance.GetComponent<NDBObject>().ActivateState(RuntimeId);
    }

    // **

    private List<NDBActionDesc> GetAttachedActions()
	{
		// Actions is created on first use so that local actions can always be added.
		if (Actions == null)
			Actions = new List<NDBActionDesc>();
		
		return Actions;
	}
		
    /// <summary>
    /// Scripts that are missing are skipped, and only the exact NDBObject type is excluded.
    /// Providers come in GetComponents order.
    /// </summary>
    private List<INDBEventsProvider> GetAttachedProviders()
    {
        List<INDBEventsProvider> result = new List<INDBEventsProvider>();

        foreach (Component component in GetComponents<Component>())
        {
            if (component == null)
                continue;

            if (component is INDBEventsProvider && component.GetType() != typeof(NDBObject))
                result.Add(component as INDBEventsProvider);
        }
        
        return result;
    }

    /// <summary>
    /// Returns the first attached provider that lists the event type, or null if none does.
    /// </summary>
    private INDBEventsProvider GetProviderOfEvent(string p_event_type)
    {
        var providers = GetAttachedProviders();
        foreach (var provider in providers)
        {
            var event_list = provider.ExposedEvents;
            if(event_list != null)
            {
                foreach (var desc in event_list)
                {
                    if (desc.EventType == p_event_type)
                        return provider;
                }
            }
        }

        return null;
    }
    
	public bool TransformIsChanged {

		get
		{
			// Compares world position, rotation and lossy scale with the last recorded state,
			// using Unity's vector and quaternion comparisons, which allow a small tolerance.
			return m_prev_transform.position != transform.position ||
				m_prev_transform.rotation != transform.rotation ||
				m_prev_transform.scale != transform.lossyScale;
		}
	}    

    /// <summary>
    /// Stores the child's transform relative to this object, which is the reverse of the
    /// composition used by InitializeLayout and UpdateEditedState. A later layout therefore puts
    /// the child back at the same world placement.
    /// </summary>
    public void NotifyChildTransformChanged(GameObject p_child)
    {
        int index = ChildrenInstances.FindIndex(c => c == p_child);
        if (index < 0)
        {
            Logs.LogW("Child [{0}] not found within [{1}]", p_child, gameObject);
            return;
        }

        var toLocalMatrix = transform.worldToLocalMatrix;

        var child_desc = Children[index];

        // A child added through AddChildObject has no transform data until its first move, so it
        // is created here.
        if (child_desc.transformData == null)
            child_desc.transformData = new TransformState();

        child_desc.transformData.matrix = toLocalMatrix * p_child.transform.localToWorldMatrix;
    }

    void ForceSetNewTransform(TransformState p_transform)
    {
        // The child's recorded state is updated first, so its own UpdateEditedState does not treat
        // this move as an edit.
        m_prev_transform = p_transform;
        transform.position = p_transform.position;
        transform.rotation = p_transform.rotation;
        transform.localScale = p_transform.scale;
    }
    
    /// <summary>
    /// When this object has moved, each child is placed again from the new matrix times its stored
    /// local matrix, so children follow their parent. The parent then records this object's new
    /// local matrix, and the new state is stored.
    /// </summary>
    public void UpdateEditedState()
    {
        if (TransformIsChanged)
        {
            TransformState tr_new = new TransformState(transform);

            if (ChildrenInstances != null)
            {
                for (int i = 0; i < ChildrenInstances.Count; i++)
                {
                    var childDesc = Children[i];
                    var childGo = ChildrenInstances[i];

                    // This leaves the whole method, so the parent is not notified and
                    // m_prev_transform is not updated; the same change is detected again on the
                    // next call.
                    if (childDesc == null || childGo == null)
                        return;

                    var tr_child = new TransformState(tr_new.matrix * childDesc.transformData.matrix);

                    childGo.GetComponent<NDBObject>().ForceSetNewTransform(tr_child);
                }
            }

            if (ParentInstance != null)
            {
                ParentInstance.GetComponent<NDBObject>().NotifyChildTransformChanged(gameObject);
            }

            m_prev_transform = tr_new;
        }
    }

    /// <summary>
    /// Follows ParentInstance up to the top object, which takes PageRoot from its NDBPage; the
    /// result is null when that object has no NDBPage.
    /// </summary>
    GameObject GetPageRoot()
    {
        GameObject result = null;

        if (ParentInstance == null)
        {
            NDBPage page = GetComponent<NDBPage>();

            result = page == null ? null : page.PageRoot;
        }
        else
        {
            result = ParentInstance.GetComponent<NDBObject>().GetPageRoot();
        }

        return result;
    }
}

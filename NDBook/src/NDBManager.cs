/*
 * Keeps scene-wide bookkeeping for book objects and turns touches into events. A reflection map
 * from component types to initializer types is built on first use; it collects initializers from a
 * game object and from those descendants that have no NDBObject of their own. Objects announced by
 * the "NDBook.Sys.ObjectCreated" event are queued, and their creation and activation actions are
 * raised together at the end of that frame. Each Update prunes destroyed objects and handles a
 * newly begun first touch as a touchable hit, a picked object, or a touch on empty screen.
 */
using UnityEngine;
using System.Reflection;
using System.Collections;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(EventsAutoSubscriber))]
public class NDBManager : MonoBehaviour
{
    /// <summary>
    /// Every read searches the whole scene with FindObjectOfType, because no instance is cached;
    /// the result is null when no NDBManager exists.
    /// </summary>
    public static NDBManager I
    {
        get
        {
            UnityEngine.Object obj = GameObject.FindObjectOfType(typeof(NDBManager));
            return obj == null ? null : obj as NDBManager;
        }
    }

    /// <summary>
    /// Null means the map has not been built yet; once filled it is shared by all callers for the
    /// rest of the run.
    /// </summary>
    private static Dictionary<Type, Type> m_component_initializers_types = null;
    public static Dictionary<Type, Type> ComponentInitializersTypes
    {
        get
        {        
            if (m_component_initializers_types == null)
            {
                m_component_initializers_types = new Dictionary<Type, Type>();

                Assembly runtime_assembly = Assembly.GetAssembly(typeof(NDBManager));
                // Only types in the assembly that defines NDBManager are scanned, so initializers
                // in other assemblies are never registered.
                foreach (Type type in runtime_assembly.GetTypes())
                {
                    // The open generic base is excluded so that it is not registered as an
                    // initializer of its own.
                    if (type == typeof(BaseComponentInitializer<>))
                        continue;

                    // The interface is matched by name, and types without it are not initializers.
                    if (type.GetInterface("IComponentInitializer") == null)
                        continue;

                    if (!type.IsDefined(typeof(ComponentInitializerAttribute), true))
                    {
                        Logs.LogW("Component Initializer type [{0}] must specify ComponentInitializerAttribute", type);
                        continue;
                    }

                    // The inherit flag is true, so an attribute declared on a base class also
                    // counts; the first attribute found gives the component type.
                    ComponentInitializerAttribute initializer_attrib = type.GetCustomAttributes(typeof(ComponentInitializerAttribute), true)[0] as ComponentInitializerAttribute;
                    Type component_type = initializer_attrib.ComponentType;

                    // The first initializer found for a component type wins; any later one is only
                    // logged, and which one comes first depends on the order GetTypes returns.
                    if (!m_component_initializers_types.ContainsKey(component_type))
                        m_component_initializers_types.Add(component_type, type);
                    else
                        Logs.LogW("Dublication of initializers for component [{0}]", component_type);
                }
            }

            return m_component_initializers_types;
        }
    }

    /// <summary>
    /// The lookup uses the component's exact runtime type, so a subclass of a mapped component gets
    /// no initializer. Results are appended to the caller's list in component order, then child by
    /// child.
    /// </summary>
    private static void CollectInitializers(GameObject p_game_object, List<IComponentInitializer> p_initializers_list)
    {
        var components_initializers_types = ComponentInitializersTypes;
        var components = p_game_object.GetComponents<Component>();

        foreach (Component component in components)
        {
            // A missing script shows up as a null entry in GetComponents, so it is logged and
            // skipped.
            if(component == null)
            {
                Logs.LogW("Possible missing component within '{0}'", p_game_object);
                continue;
            }
            
            Type intializer_type = null;
            if (!components_initializers_types.TryGetValue(component.GetType(), out intializer_type))
                continue;

            // The initializer type may define an optional static IsInitializationRequired that
            // takes the component and returns bool. When it returns false, no initializer is
            // created for that component.
            MethodInfo is_initialization_required = intializer_type.GetMethod("IsInitializationRequired", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (is_initialization_required != null)
            {
                if (!((bool)is_initialization_required.Invoke(null, new object[] { component })))
                    continue;
            }

            // Activator needs a parameterless constructor; Prepare binds the new initializer to
            // its component before it is stored.
            IComponentInitializer initializer = Activator.CreateInstance(intializer_type) as IComponentInitializer;
            initializer.Prepare(component);
            p_initializers_list.Add(initializer);
        }

        // The recursion stops at any child carrying its own NDBObject, because that object builds
        // its own context in its own Awake.
        for (int ch = 0; ch < p_game_object.transform.GetChildCount(); ch++)
        {
            Transform child_transform = p_game_object.transform.GetChild(ch);
            var child_ndbobject = child_transform.GetComponent<NDBObject>();

            if (child_ndbobject == null)
                CollectInitializers(child_transform.gameObject, p_initializers_list);
        }
    }

    /// <summary>
    /// Each call builds a new list, so every caller gets its own context and initializer instances.
    /// </summary>
    public static GameObjectInitializationContext GetInitializationContext(GameObject p_game_object)
    {
        List<IComponentInitializer> initializers = new List<IComponentInitializer>();
        CollectInitializers(p_game_object, initializers);
        return new GameObjectInitializationContext(initializers);
    }

    // *** Object creation control ***
    private List<NDBObject> m_initialization_queue = new List<NDBObject>();
    /// <summary>
    /// Every object announced as created is kept here, and Update removes the entries whose objects
    /// have been destroyed.
    /// </summary>
    private List<NDBObject> m_objects = new List<NDBObject>();

    /// <summary>
    /// The coroutine is started only while the queue is still empty, so one run handles every
    /// object created before the end of the frame. For example, three objects created in one frame
    /// start one coroutine, which raises the events for all three.
    /// </summary>
    [EventHandler(EventName = "NDBook.Sys.ObjectCreated")]
    void ObjectCreated(NDBObject p_obj)
    {
        m_objects.Add(p_obj);

        if (m_initialization_queue.Count == 0)
            StartCoroutine(ProcessInitializationQueue());

        m_initialization_queue.Add(p_obj);
    }

    [EventHandler(EventName = "NDBook.Sys.ObjectDestroyed")]
    void ObjectDestoyed(NDBObject p_obj)
    {
    }

    // active state 
    private IEnumerator ProcessInitializationQueue()
    {
        // Waiting for the end of the frame lets the whole batch of objects created in this frame
        // join the queue before any event is raised.
        yield return new WaitForEndOfFrame();

        // raise created events
        foreach (NDBObject obj in m_initialization_queue)
            obj.OnCreated.Raise(obj);

        // Every OnCreated has already been raised at this point. OnActivated is raised only for
        // objects active at this moment.
        foreach (NDBObject obj in m_initialization_queue)
            if (obj.IsActive)
                obj.OnActivated.Raise(obj);

        // Emptying the queue lets the next ObjectCreated start a fresh coroutine.
        m_initialization_queue.Clear ();
    }

    private void RefreshObjectsList()
    {
        // Unity's overloaded equality treats destroyed objects as null, so this removes the
        // entries for destroyed objects.
        m_objects.RemoveAll(obj => obj == null);
    }

    // *** picking and touching

    static T GetSelfOrParentComponent<T>(GameObject p_game_object)
        where T : Component
    {
        // The search walks up the parent chain until it finds a T; past the root it returns null.
        if (p_game_object == null)
            return null;

        T self = p_game_object.GetComponent<T>();
        
        return self == null ?
              GetSelfOrParentComponent<T>(p_game_object.transform.parent == null ? null : p_game_object.transform.parent.gameObject)
            : self;
    }

    private void ProcessGlobalTouch()
    {
        Events.Self.Send("NDBook.Stroke.Start");
    }

    private void UpdateInput()
    {
        // Without a touch device no input is handled at all.
        if (!TouchDevice.Is)
            return;

        if (TouchDevice.Touches.Length == 0)
            return;

        TouchState current_touch = TouchDevice.Touches[0];
        // Only the first touch is read, and only in its Began phase, so a touch that is held down
        // triggers once.
        if (current_touch.Phase != TouchPhase.Began)
            return;

        var cam = Camera.main;
        var ray = cam.ScreenPointToRay(current_touch.Position);
        RaycastHit ray_hit;

        // This stays true unless an NDBTouchable is found. A ray that hits a collider with no
        // touchable above it still counts as an empty place and starts a stroke.
        bool touch_nonpickable_place = true;
        if (Physics.Raycast(ray, out ray_hit))
        {
            GameObject picked_object = ray_hit.collider.gameObject;

            // touchable
            var touchable = GetSelfOrParentComponent<NDBTouchable>(picked_object);
            // The touchable may sit on the hit collider's object or on any of its ancestors.
            if (touchable != null)
            {
                touch_nonpickable_place = false;
                touchable.RaiseTouched();
            }

            // picking
            try
            {
                // The picked-object event is sent for every ray hit, whether or not a touchable
                // was found; an EventNotHandled exception is ignored.
                Events.Self.Send<GameObject>("NDBook.Game.ObjectPicked", picked_object, SendEventOptions.DontRequireReceiver);
            }
            catch(EventNotHandled)
            { }
        }
        else
        {
            // touch nonpickable place
            var global_events_handlers = FindObjectsOfType(typeof(NDBGlobalEvents));
            // Only handlers whose nearest NDBObject, on itself or above, is active receive the
            // screen-touch event.
            foreach (NDBGlobalEvents handler in global_events_handlers)
            {
				// The handler's owning NDBObject is found on its own object or on the nearest
				// ancestor that has one.
				NDBObject ndb_obj = GetSelfOrParentComponent<NDBObject>(handler.gameObject);

                if (!ndb_obj.IsActive)
                    continue;

                handler.OnTouchScreen.Raise(ndb_obj);
            }

            // set current picking state for NDBObjects graph
            Events.Self.Send<GameObject>("NDBook.Game.ObjectPicked", null, SendEventOptions.DontRequireReceiver);
        }

        // A stroke starts whenever the touch did not land on a touchable, both on a miss and on a
        // hit without a touchable.
        if (touch_nonpickable_place)
            ProcessGlobalTouch();
    }

    /// <summary>
    /// True when an NDBook component exists in the scene; the scene is searched again on each read.
    /// </summary>
    public static bool RunnedAsBook 
    { 
        get 
        { 
            return FindObjectOfType(typeof(NDBook)) != null; 
        } 
    }

    void Start()
    {
		// The manager is placed at the world origin before anything else runs.
		transform.position = Vector3.zero;       
    	
        // Outside a book, nothing else starts the page, so the manager sends "OnPageStarted" to
        // the active page itself. That name matches NDBObject's OnPageStarted handler.
        if(!RunnedAsBook)
        {
            NDBPage active_page = GameUtils.GetActivePage();
            GameUtils.SendPageUnityMessage(active_page, "OnPageStarted");
        }
    }

    void OnGUI()
    {
    }

    public int TargetScreenWidth = 1;
    public int TargetScreenHeight = 1;

    void Update()
    {
        // Destroyed objects are pruned before input is handled on each frame.
        RefreshObjectsList();
        UpdateInput();
    }
}

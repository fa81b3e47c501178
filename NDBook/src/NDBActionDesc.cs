/*
 * Stores an action's description as named parameters. Keys starting with '#' hold bookkeeping: id,
 * type name, event type, execute-once flag, graph position, cached exposed events and attached
 * child descriptions. The other keys hold values for the action's fields. CreateActionInstance
 * turns the description into a runnable action, either built directly by CreateActionInstance_Raw
 * or wrapped in NDBActionInstancingStub. Reads go through GetParam, which writes a default back
 * when a key is missing, and stored sequences of child descriptions are connected as children.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Serializable description of NDBook Actions.
/// </summary>
[Serializable]
public class NDBActionDesc : ParametersStorage, IGraphObject, INDBEventsProvider
{
    #region IGraphObject

    Vector2 IGraphObject.Position
    {
        get 
        { 
            // Both coordinates default to negative infinity, the same default that each exposed
            // event entry gets.
            return GetParam<Vector2>("#m_graph_object_position", () => { return new Vector2(float.NegativeInfinity, float.NegativeInfinity); }); 
        }

        set 
        { 
            this["#m_graph_object_position"] = value; 
        }
    }
    #endregion

    #region INDBEventProvider

    IList<INDBEventDesc> INDBEventsProvider.ExposedEvents
    {
        get
        {
            Type actionType = ReflectionHelper.GetRuntimeType(this.ActionType);
            if ( actionType == null ) return null; // can occure in case then Action type attribute destroyd

            // A type with no exposed events also gives null, so callers must handle null as well
            // as a list.
            if ( ! ReflectionHelper.TypeHasExposedEvents(actionType) ) return null;

            // Built once from the events the type exposes and kept in storage, so later reads
            // return the same list object until the ActionType setter clears it.
            return GetParam<List<INDBEventDesc>>("#m_exposed_events", () => { 
                List<INDBEventDesc> evs = new List<INDBEventDesc>();

                List<ReflectionHelper.ObjectEventDesc> typeExposedEvents = ReflectionHelper.GetEventsExposedByType(actionType, null);
                foreach (var exposedEventDesc in typeExposedEvents)
                {
                    evs.Add(new EventDesc() { 
                            description = exposedEventDesc.description, type = exposedEventDesc.type, name = exposedEventDesc.name,
                            x = float.NegativeInfinity, y = float.NegativeInfinity});
                }

                return evs;
            });
        }
    }

    void INDBEventsProvider.AddAction(NDBActionDesc p_action_desc)
    {
        // GetAttachedActions returns the stored list, so the add changes storage in place; Store
        // is called afterwards.
        GetAttachedActions().Add(p_action_desc);

        Store();
    }

    void INDBEventsProvider.RemoveAction(NDBActionDesc p_action_desc)
    {
        List<NDBActionDesc> actions = GetAttachedActions();
        // Matches by ActionId rather than by reference, so a different description object with the
        // same id removes the stored one. Only the first match is removed.
        int actionIndex = actions.FindIndex((NDBActionDesc a) => { return a.ActionId == p_action_desc.ActionId; });

        if ( actionIndex >= 0 )
        {
            actions.RemoveAt(actionIndex);

            Store();
        }
        else
        {
            Logs.LogW("Try remove action that not exist within container");
        }
    }

    IList<NDBActionDesc> INDBEventsProvider.AttachedActions
    {
        get { return GetAttachedActions(); }
    }

    #endregion

    T GetParam<T>(string p_param_name, Func<T> p_default_value)
    {
        // Missing or cleared values are written back on first read, so reading a getter changes the
        // storage.
        if (this[p_param_name] == null)
            this[p_param_name] = p_default_value();

        // The stored value is cast straight to T, so a value of another type under the key throws
        // InvalidCastException.
        return (T)this[p_param_name];
    }

    /// <summary>
    /// Any value that is a sequence of NDBActionDesc has each element passed to ConnectChild. Null
    /// values and other types get only the base handling.
    /// </summary>
    protected override void PreprocessValue(object p_value)
    {
        base.PreprocessValue(p_value);

        if ( p_value == null ) return;

        IEnumerable<NDBActionDesc> actionDescs = p_value as IEnumerable<NDBActionDesc>;
        if ( actionDescs != null )
        {
            foreach (var actionDesc in actionDescs)
            {
                ConnectChild(actionDesc);
            }
        }
    }

    public Guid ActionId
    {
        // The first read creates and stores a new Guid; later reads return that same value.
        get { return GetParam("#m_action_id", () => { return Guid.NewGuid(); }); }
    }

    public string ActionType
    {
        get { return GetParam("#m_action_type", () => { return string.Empty; }); }
        set
        {
            // The events cached for another action type are built again on the next read.
            if (this.ContainsParameter("#m_exposed_events") && value != ActionType) this["#m_exposed_events"] = null;
            this["#m_action_type"] = value;
        }
    }

    public string EventType
    {
        get { return GetParam("#m_event_type", () => { return string.Empty; }); }
        set { this["#m_event_type"] = value; }
    }

    public bool ExecuteOnce
    {
        get { return GetParam("#m_execute_once", () => { return false; }); }
        set { this["#m_execute_once"] = value; }
    }

    /// <summary>
    /// Instantiate and return Action object instance.
    /// </summary>
    /// <returns>Action object instance.</returns>
    public INDBAction CreateActionInstance()
    {
        // Type.GetType with a name that is not assembly-qualified only searches the calling
        // assembly and mscorlib. A type that can't be found logs a warning and gives null.
        Type actionType = Type.GetType(this.ActionType);
        if ( actionType == null )
        {
            Logs.LogW("Action type [{0}] currently not exists within project !", this.ActionType);
            return null;
        }

        Inv.Ensure(actionType.IsDefined(typeof(NDBActionDescAttribute), true), 
            "Attempt to instantiated object [{0}] as action, but NDBActionDescAttribute isn't defined !", actionType);

        // Takes the first entry of the attribute array, which relies on the attribute check above.
        NDBActionDescAttribute actionAttribute = actionType.GetCustomAttributes(typeof(NDBActionDescAttribute), true)[0] as NDBActionDescAttribute;
        
        // An action marked requireInstancing, or set to run once, is wrapped in a stub built from
        // this description. Otherwise a fresh instance is built on each call. For example,
        // ExecuteOnce true with requireInstancing false still gives the stub.
        bool executeOnce = this.ExecuteOnce;

        // instantiate action instance
        if (actionAttribute.requireInstancing || executeOnce)
        {
            return new NDBActionInstancingStub(this, executeOnce);
        }
        else
        {
            return CreateActionInstance_Raw();
        }
    }

    public INDBAction CreateActionInstance_Raw()
    {
        Type actionType = Type.GetType(this.ActionType);
        Inv.Ensure(actionType != null, "There is no [{0}] type within current build !", this.ActionType);

        // Activator.CreateInstance needs a public parameterless constructor on the action type.
        object actionInstance = Activator.CreateInstance(actionType);
        Inv.Ensure(actionInstance is INDBAction, "[{0}] isn't INDBAction", actionType);

        // fill parameters values
        foreach (var kv in this.Parameters)
        {
            // Every other key is taken as a public field name on the action type. Keys with no
            // matching field are warned about and skipped. Values are assigned as stored, so a
            // value whose type doesn't fit the field makes SetValue throw ArgumentException.
            if ( kv.Key.StartsWith("#") ) continue; // skip system properties
            
            var actionField = actionType.GetField(kv.Key);
            if ( actionField == null )
            {
                Logs.LogW("There is no filed [{0}] within [{1}]", kv.Key, actionType);
                continue;
            }

            // assign value
            actionField.SetValue(actionInstance, kv.Value);
        }

        // if we have attached actions - add each to action
        if (this.ContainsParameter("#m_attached_actions"))
        {
            // Checking ContainsParameter first keeps GetAttachedActions from storing an empty list
            // on descriptions that have none. Each child description is handed to
            // NDBUtils.AddAction together with the new instance.
            foreach (var attachedActionDesc in this.GetAttachedActions())
                NDBUtils.AddAction(actionInstance, attachedActionDesc);
        }

        return actionInstance as INDBAction;
    }

    private List<NDBActionDesc> GetAttachedActions()
    {
        // The empty default list is stored on the first read, so callers that add to the returned
        // list change the stored one.
        return GetParam<List<NDBActionDesc>>("#m_attached_actions", () => { return new List<NDBActionDesc>(); });
    }

    [Serializable]
    private class EventDesc : IGraphObject, INDBEventDesc
    {
        public float x;
        public float y;

        public string   name;
        public string   type;
        public string   description;

        Vector2 IGraphObject.Position
        {
            get { return new Vector2(x, y); }

            set { this.x = value.x; this.y = value.y; }
        }

        string INDBEventDesc.EventName
        {
            get { return name; }
        }

        string INDBEventDesc.EventType
        {
            get { return type; }
        }

        string INDBEventDesc.EventDescription
        {
            get { return description; }
        }
    }
}

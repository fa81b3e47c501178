/*
 * Reflection lookups for actions and events. It lists action types from the assembly that holds
 * INDBAction, treats properties returning ActionsContainer as an object's events, and describes
 * fields marked as action parameters with names, descriptions and defaults. The action list and
 * the NDBObject event list are built once and cached in static fields; the other lookups run
 * afresh on each call.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

public static class ReflectionHelper
{
    public static List<ActionEntry> AvailableActions
    {
        get
        {
            if (m_available_actions == null)
            {
                var actions = new List<ActionEntry>();

                // Only the assembly holding INDBAction is scanned, so action types in other
                // assemblies are not listed.
                Assembly assembly = Assembly.GetAssembly(typeof(INDBAction));
                foreach (Type type in assembly.GetTypes())
                {
                    // The interface is matched by its simple name, not by type.
                    if (type.GetInterface("INDBAction") == null)
                    {
                        // not interested
                        continue;
                    }

                    if (!type.IsDefined(typeof(NDBActionDescAttribute), true))
                    {
                        Logs.LogW("Action type [{0}] must specify NDBActionAttribute", type);
                        continue;
                    }


                    var attrs = type.GetCustomAttributes(typeof(NDBActionDescAttribute), true);
                    // Only the first attribute is read, and a type with isHidden set, such as the
                    // instancing stub, is left out of the list.
                    NDBActionDescAttribute actionAttribute = attrs[0] as NDBActionDescAttribute;

                    if (!actionAttribute.isHidden)
                    {
                        actions.Add(new ActionEntry
                        {
                            type = type,
                            name = actionAttribute.name,
                            description = actionAttribute.description
                        });
                    }
                }

                // Callers share this one list, so changing it changes what every later read
                // returns.
                m_available_actions = actions;
            }

            return m_available_actions;
        }
    }

    public static bool TypeHasExposedEvents(Type p_type)
    {
        foreach (PropertyInfo property in p_type.GetProperties())
        {
            // A property counts as an event only when its getter returns exactly ActionsContainer;
            // subclasses do not count.
            if (property.GetGetMethod().ReturnType == typeof(ActionsContainer))
            {
                return true;
            }
        }

        return false;
    }

    public static List<ObjectEventDesc> GetEventsExposedByType(Type p_type, object p_object_with_events)
    {
        List<ObjectEventDesc> events = new List<ObjectEventDesc>();

        foreach (PropertyInfo property in p_type.GetProperties())
        {
            var getMethod = property.GetGetMethod();
            if (getMethod.ReturnType != typeof(ActionsContainer))
            {
                continue;
            }

            ActionsContainer container = null;
            // With no object, only names and types are filled in and container stays null, as for
            // AvailableObjectEvents.
            if (p_object_with_events != null)
            {
                container = property.GetGetMethod().Invoke(p_object_with_events, null) as ActionsContainer;
            }
            // Name and type both take the property name, for example OnTouch for NDBTouchable.
            events.Add(new ObjectEventDesc
            {
                name = property.Name,
                description = "some event",
                type = property.Name,
                container = container
            });
        }

        return events;
    }

    public static List<ObjectEventDesc> GetEventsExposedGameObject(GameObject p_game_object)
    {
        List<ObjectEventDesc> events = new List<ObjectEventDesc>();
        if (p_game_object == null)
        {
            Logs.LogW("GetEventsExposedGameObject passed null game object");
            return events;
        }

        foreach (Component component in p_game_object.GetComponents<Component>())
        {
            // Null entries are logged and skipped.
            if (component == null)
            {
                Logs.LogW("p_game_object.GetComponents<Component> () returned null component [{0}]!", p_game_object.name);
                continue;
            }

            Type compType = component.GetType();
            if (!TypeHasExposedEvents(compType))
            {
                continue;
            }

            List<ObjectEventDesc> compEvents = GetEventsExposedByType(compType, component);
            if (compEvents != null && compEvents.Count > 0)
            {
                events.AddRange(compEvents);
            }
        }

        return events;
    }

    public static List<ObjectEventDesc> AvailableObjectEvents
    {
        get
        {
            if (m_available_events == null)
            {
                // Built from the NDBObject type with no instance, so every entry has a null
                // container.
                m_available_events = GetEventsExposedByType(typeof(NDBObject), null);
            }
            return m_available_events;
        }
    }

    public static object DefaultOf(Type p_type)
    {
        // Value types get their zero value, for example 0 for int or false for bool; reference
        // types get null.
        return p_type.IsValueType ? Activator.CreateInstance(p_type) : null;
    }

    public static List<ActionField> GetActionEditableFields(Type p_action_type)
    {
        List<ActionField> fields = new List<ActionField>();
        if (p_action_type == null)
        {
            return fields;
        }

        foreach (FieldInfo field in p_action_type.GetFields())
        {
            if (!field.IsDefined(typeof(NDBActionParameterAttribute), true))
            {
                continue;
            }

            var attrs = field.GetCustomAttributes(typeof(NDBActionParameterAttribute), true);
            NDBActionParameterAttribute paramAttribute = attrs[0] as NDBActionParameterAttribute;

            // The field name is used when the attribute gives none. For Action_PlaySound.soundName
            // the name is Sound and the description is 'Sound name to play:[System.String]'.
            string name = string.IsNullOrEmpty(paramAttribute.name) ? field.Name : paramAttribute.name;
            string calculatedDescription = string.IsNullOrEmpty(paramAttribute.description)
                ? string.Format("field:[{0}]", field.FieldType)
                : string.Format("{0}:[{1}]", paramAttribute.description, field.FieldType);
            object defaultValue = paramAttribute.defaultValue;
            if (defaultValue == null)
            {
                // An attribute without a defaultValue falls back to the field type's default
                // through DefaultOf.
                defaultValue = DefaultOf(field.FieldType);
            }

            fields.Add(new ActionField
            {
                field = field,
                name = name,
                description = calculatedDescription,
                defaultValue = defaultValue
            });
        }

        return fields;
    }

    public static void TryInvokeDynamic_Method(object p_obj, string p_method_name, params object[] p_parameters)
    {
        var type = p_obj.GetType();
        // Only instance methods are searched, public or not, and a name with no match does
        // nothing.
        MethodInfo method = type.GetMethod(p_method_name,
                                           BindingFlags.Instance |
                                           BindingFlags.Public |
                                           BindingFlags.NonPublic);
        if (method != null)
        {
            // An empty or null parameter list is passed as null, which Invoke accepts for a method
            // without parameters.
            object[] dynamicParams = p_parameters != null ? (p_parameters.Length == 0 ? null : p_parameters) : null;
            method.Invoke(p_obj, dynamicParams);
        }
    }

    public static Type GetRuntimeType(string p_type_name)
    {
        Assembly assembly = Assembly.GetAssembly(typeof(NDBObject));
        // Needs the full type name, looks only in NDBObject's assembly, and returns null when the
        // type is not found.
        return assembly.GetType(p_type_name);
    }

    #region local types

    /// <summary>
    /// One action type offered for use, with the name and description taken from its attribute.
    /// </summary>
    public class ActionEntry
    {
        public Type type;
        public string name;
        public string description;
    }

    /// <summary>
    /// One event found on a type; container is null when no object was given.
    /// </summary>
    public class ObjectEventDesc
    {
        public string type;
        public string name;
        public string description;
        public ActionsContainer container;
    }

    /// <summary>
    /// One editable action field with its display name, description and default value.
    /// </summary>
    public class ActionField
    {
        public FieldInfo field;
        public string name;
        public string description;
        public object defaultValue;
    }

    #endregion

    #region static fields
    static List<ObjectEventDesc> m_available_events;
    static List<ActionEntry> m_available_actions = null;
    #endregion
}

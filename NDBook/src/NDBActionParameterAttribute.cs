using System;

using UnityEngine;

/// <summary>
/// NDBActionParameter attribute. Used to mark Action parameters
/// for external access.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class NDBActionParameterAttribute : Attribute
{
    /// <summary>
    /// Parameter name
    /// </summary>
    public string   name;

    /// <summary>
    /// Parameter description
    /// </summary>
    public string   description;

    /// <summary>
    /// Default parameter value
    /// </summary>
    public object   defaultValue;
}

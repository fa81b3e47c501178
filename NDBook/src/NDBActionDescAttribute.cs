using System;


/// <summary>
/// Attribute for NDBook Action.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class NDBActionDescAttribute : Attribute
{
    /// <summary>
    /// Action name.
    /// </summary>
    public string   name;
    
    /// <summary>
    /// Action description.
    /// </summary>
    public string   description;

    /// <summary>
    /// Indicate that this action require explicit instantiating. Simple stateless actions shouldn't require instantiating
    /// because instance of this action will be created on demand when NDBActionDesc wants to generate Action.    
    /// </summary>
    public bool     requireInstancing;

    /// <summary>
    /// If this action hidden within GUI
    /// </summary>
    public bool     isHidden;
}

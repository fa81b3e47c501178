/// <summary>
/// A sealed type with no state; its static Value always returns null.
/// </summary>
sealed class VoidType {
    public VoidType() {}
    public static VoidType Value { get { return null; } }
}

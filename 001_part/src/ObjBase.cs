using UnityEngine;

/// <summary>
/// Base of the page's animated scripts: they receive the string messages sent to the page's objects
/// (NDPAGE-READY when the page starts, and the scripts' own start messages) in CatchMessage.
/// </summary>
public class ObjBase : MonoBehaviour
{
    /// <summary>
    /// While set, smoke neither spawns nor moves.
    /// </summary>
    public bool frozen = false;

    protected virtual void CatchMessage(string message)
    {
    }

    /// <summary>
    /// Sends the message to CatchMessage of every object of the page this object is on; it hides
    /// Unity's SendMessage, which would look for a method of that name.
    /// </summary>
    public new void SendMessage(string message)
    {
        Utils.ProcessTransformHierarchy(transform.root, (GameObject o) =>
        {
            o.SendMessage("CatchMessage", message, SendMessageOptions.DontRequireReceiver);
        });
    }

    /// <summary>
    /// Destroys the object; a missing object is ignored.
    /// </summary>
    protected void Delete(GameObject obj)
    {
        if (obj != null)
        {
            Destroy(obj);
        }
    }
}

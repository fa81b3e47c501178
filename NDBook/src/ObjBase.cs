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
    /// Unity's SendMessage, which would look for a method of that name. In a book the page is under
    /// this object's root; an object built by a page shown alone is a root of its own, and the page
    /// is then the one shown.
    /// </summary>
    public new void SendMessage(string message)
    {
        NDBPage page = transform.root.GetComponentInChildren<NDBPage>();
        if (page == null)
        {
            page = GameUtils.GetActivePage();
        }

        GameUtils.SendPageUnityMessage(page, "CatchMessage", message);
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

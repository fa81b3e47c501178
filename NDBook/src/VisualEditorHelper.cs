/*
 * Runs in edit mode too, calling UpdateEditedState on every active NDBObject in the scene on each
 * Update.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VisualEditorHelper : MonoBehaviour
{
    void Update()
    {
        var dynObjects = FindObjectsOfType(typeof(NDBObject));
        foreach (NDBObject item in dynObjects)
        {
            item.UpdateEditedState();
        }
    }
}

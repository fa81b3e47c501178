/*
 * Unity component that only holds one action description in a public field.
 */
using UnityEngine;

public class ActionHolderHelper : MonoBehaviour
{
    public NDBActionDesc EditedObject;
}

/*
 * Component that exposes one action container, OnTouchScreen, for other code to raise.
 */
using UnityEngine;

public class NDBGlobalEvents : MonoBehaviour
{
    ActionsContainer m_on_touch_screen = new ActionsContainer();
    public ActionsContainer OnTouchScreen
    {
        get { return m_on_touch_screen; }
    }
}

using System;
using UnityEngine;

/// <summary>
/// Base of the scripts that react to taps: a tap on the object (the player's pick) sends onTapMessage
/// to the page and runs onTapAction; while the touch that picked it moves, onSlideAction runs each
/// frame.
/// </summary>
[RequireComponent(typeof(EventsAutoSubscriber))]
public class TouchObject : ObjBase
{
    public string onTapMessage = string.Empty;
    public bool onTapMessageOn = true;

    /// <summary>
    /// Id of the touch that picked the object, -1 when none holds it.
    /// </summary>
    private int m_touch_id = -1;
    private Vector2 m_touch_point;

    /// <summary>
    /// Scripts with an Update of their own replace this one, and with it the slide tracking.
    /// </summary>
    void Update()
    {
        TrackTouch();
        Update_This();
    }

    protected virtual void Update_This()
    {
    }

    protected virtual void onTapAction()
    {
    }

    protected virtual void onSlideAction()
    {
    }

    protected void activateOnTap()
    {
        if (onTapMessageOn && !string.IsNullOrEmpty(onTapMessage))
        {
            SendMessage(onTapMessage);
        }

        onTapAction();
    }

    /// <summary>
    /// A pick of this object or of anything below it counts as a tap on it.
    /// </summary>
    [EventHandler(EventName = "NDBook.Game.ObjectPicked")]
    protected void OnObjectPicked(GameObject p_picked)
    {
        if (p_picked == null || !p_picked.transform.IsChildOf(transform))
        {
            return;
        }

        TouchState[] touches = TouchDevice.Touches;
        m_touch_id = touches.Length > 0 ? touches[0].TouchId : -1;
        if (m_touch_id >= 0)
        {
            m_touch_point = touches[0].Position;
        }

        activateOnTap();
    }

    private void TrackTouch()
    {
        if (m_touch_id < 0)
        {
            return;
        }

        TouchState touch = Array.Find(TouchDevice.Touches, t => t.TouchId == m_touch_id);
        if (touch == null || touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled)
        {
            m_touch_id = -1;
            return;
        }

        m_touch_point = touch.Position;
        if (touch.Phase == TouchPhase.Moved)
        {
            onSlideAction();
        }
    }

    /// <summary>
    /// Screen position of the touch that picked the object.
    /// </summary>
    protected Vector2 getTouchPoint()
    {
        return m_touch_point;
    }

    /// <summary>
    /// Screen pixels in world units of the main orthographic camera.
    /// </summary>
    protected float screenToWorldX(float p_pixels)
    {
        return p_pixels * 2.0f * Camera.main.orthographicSize / Screen.height;
    }
}

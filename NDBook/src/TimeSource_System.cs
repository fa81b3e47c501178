/*
 * Measures seconds of Unity game time since construction or the last Reset.
 */
using UnityEngine;

public class TimeSource_System : ITimeSource
{
    private float m_start_time = Time.time;

    public void Reset()
    {
        m_start_time = Time.time;
    }

    #region ITimeSource Members

    public float CurrentTime
    {
        get { return (Time.time - m_start_time); }
    }

    #endregion
}

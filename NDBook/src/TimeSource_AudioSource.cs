/*
 * Reports an AudioSource's playback time as the current time, or -1 while it is not playing.
 */
using UnityEngine;

public class TimeSource_AudioSource : ITimeSource
{
    private AudioSource m_source;

    public TimeSource_AudioSource( AudioSource p_source )
    {
        m_source = p_source;
    }

    #region ITimeSource Members

    public float CurrentTime
    {
        get { return m_source.isPlaying ? m_source.time : -1; }
    }

    #endregion
}

/*
 * Takes over an Animation's autoplay so that play starts only when OnStart is called. On prepare
 * it records the object's world position and rotation, so OnReset can stop and rewind the
 * animation and put the object back there.
 */
using UnityEngine;

[ComponentInitializer(typeof(Animation))]
public class Animation_Initializer : BaseComponentInitializer<Animation>
{
    bool m_auto_play;

    Vector3 m_initial_pos;
    Quaternion m_initial_rot;

    static bool IsInitializationRequired(Animation p_anim)
    {
        return true;
    }

    #region BaseComponentInitializer<T> implementation

    protected override void OnPrepare(Animation p_component)
    {
        m_auto_play = p_component.playAutomatically;
        // Autoplay is switched off and any running clip is stopped, so nothing plays between
        // prepare and start.
        if (p_component.playAutomatically)
        {
            p_component.playAutomatically = false;
            
            if (p_component.isPlaying)
            {
                p_component.Stop();
            }
        }

        // These are world-space values, and OnReset writes them back as world position and
        // rotation.
        m_initial_pos = p_component.gameObject.transform.position;
        m_initial_rot = p_component.gameObject.transform.rotation;
    }

    protected override void OnStart(Animation p_component)
    {
        if (m_auto_play)
        {
            p_component.Play();
        }
    }

    protected override void OnReset(Animation p_component)
    {
        p_component.Stop();
        p_component.Rewind();
        p_component.transform.position = m_initial_pos;
        p_component.transform.rotation = m_initial_rot;
    }

    #endregion
}

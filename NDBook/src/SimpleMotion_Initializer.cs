/*
 * Takes over NDBSimpleMotion's PlayOnStart so the motion starts only when OnStart is called, and
 * uses the motion's own Reset on reset.
 */
using UnityEngine;

[ComponentInitializer(typeof(NDBSimpleMotion))]
public class SimpleMotion_Initializer : BaseComponentInitializer<NDBSimpleMotion>
{
    bool m_auto_start;

    static bool IsInitializationRequired(NDBSimpleMotion p_component)
    {
        return true;
    }

    #region BaseComponentInitializer<T> implementation

    protected override void OnPrepare(NDBSimpleMotion p_component)
    {
        m_auto_start = p_component.PlayOnStart;
        // Cleared so that the component's own Start, if it runs after this, does not start the
        // motion.
        p_component.PlayOnStart = false;
    }

    protected override void OnStart(NDBSimpleMotion p_component)
    {
        if (m_auto_start)
        {
            p_component.StartMotion();
        }
    }

    protected override void OnReset(NDBSimpleMotion p_component)
    {
        p_component.Reset();
    }
    #endregion
}

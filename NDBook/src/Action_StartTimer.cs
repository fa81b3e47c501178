/*
 * Action that starts a timer on the owning object and, whenever the timer calls back, raises the
 * actions held in OnTimer against that same object.
 */
using UnityEngine;

[NDBActionDesc(name = "Start Timer")]
class Action_StartTimer : INDBAction
{
    [NDBActionParameter(name = "Period", description = "Period of timer", defaultValue = 1.0f)]
    public float period;

    [NDBActionParameter(name = "Repeats", description = "Count of timer's intervals", defaultValue = 1)]
    public int repeats;

    ActionsContainer m_on_timer = new ActionsContainer();
    public ActionsContainer OnTimer
    {
        get { return m_on_timer; }
    }

    public void Do(NDBObject p_obj)
    {
        // The callback captures p_obj, so the raised actions target the object this action ran on.
        Timers.StartTimer(p_obj, period, repeats, delegate()
        {
            OnTimer.Raise(p_obj);
        });
    }
}

/*
 * Runs delayed and repeating callbacks as coroutines on one hidden helper GameObject, which is
 * created on first use. StartTimer packs the host, callback, period and count into a TimerState
 * and schedules it. Each run waits one period, skips the call if the timer was destroyed or its
 * host is gone, decrements the count, schedules the next run and then calls the callback.
 */
using UnityEngine;
using System.Collections;
using System;

public static class Timers
{
    private class TimerState : ITimer
    {
        public MonoBehaviour timerHelper;

        public MonoBehaviour host;
        public Action func;
        public float period;
        public int repeats = 0;

        public bool isDestroyed = false;

        #region ITimer Members

        public void Pause( bool p_pause )
        {
        }

        public void Destroy()
        {
            isDestroyed = true;
        }

        #endregion
    }

    private static TimerHelperComponent m_timer_helper = null;

    private static MonoBehaviour TimerHelper
    {
        get
        {
            if (m_timer_helper == null)
            {
                var go = new GameObject("Timers helper");
                m_timer_helper = go.AddComponent<TimerHelperComponent>();
            }

            return m_timer_helper;
        }
    }

    private static IEnumerator TimerRoutine( TimerState p_timer )
    {
        yield return new WaitForSeconds(p_timer.period);

        if (p_timer.isDestroyed == false && p_timer.host != null)
        {
            // A negative count is never decremented, so it repeats until Destroy; a count of 3
            // gives three calls and 0 gives none.
            if (p_timer.repeats > 0)
                p_timer.repeats--;
            // Scheduling before the callback means an exception thrown by func does not stop the
            // next run.
            PendingTimer(p_timer);
            p_timer.func();
        }
    }

    private static void PendingTimer( TimerState p_timer )
    {
        if (p_timer.repeats == 0 || p_timer.timerHelper == null)
            return;
        p_timer.timerHelper.StartCoroutine(TimerRoutine(p_timer));
    }

    public static void StartTimer( MonoBehaviour p_host, float p_period, int p_repeats, Action p_timer_func )
    {
        var tstate = new TimerState()
        {
            timerHelper = TimerHelper,
            host = p_host,
            func = p_timer_func,
            period = p_period,
            repeats = p_repeats
        };

        PendingTimer(tstate);
    }

}

class TimerHelperComponent : MonoBehaviour
{
}

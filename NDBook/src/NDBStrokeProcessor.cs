/*
 * Recognizes a straight slide made with the first finger and announces it on the Events bus. A
 * NDBook.Stroke.Start event starts a coroutine that, each frame while a finger is down, records
 * the first touch if it moved, drops samples older than TouchLiveTime and tests the rest for a
 * slide. A recognized slide sends NDBook.Stroke.Sliding and ends the stroke. The stroke also ends
 * when touches stop or on NDBook.Stroke.Stop, and each end clears the samples and sends
 * NDBook.Stroke.Stoped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


[RequireComponent(typeof(EventsAutoSubscriber))]
public class NDBStrokeProcessor : MonoBehaviour
{
    public class Stroke_SlidingInfo
    {
        public Vector2 Start;
        public Vector2 End;
    }

    public float TouchLiveTime = 0.25f; // A second after a touch point should be removed
    public float SlideThreshold = 50; // A minimum distance from start touch position to the last touch position, which should be crossed by the user to form a slide
    bool m_global_stroke_is_processed = false;

    public class TouchEntry
    {
        public float LiveTime;
        public TouchState Touch;
    }

    List<TouchEntry> m_stroke_touches = new List<TouchEntry>();


    /// <summary>
    /// Each sample's direction must satisfy 1 - |dot| &lt;= 0.1 against the first one, within about
    /// 26 degrees; because the dot is taken as absolute, a reversed direction also passes. The
    /// distance from the first to the last position must then reach SlideThreshold: (0,0) to
    /// (30,40) is 50, which meets the default.
    /// </summary>
    bool TryRecongnizeSlide(List<TouchEntry> p_touches, out Vector2 p_start, out Vector2 p_end)
    {
        p_start = Vector2.zero;
        p_end = Vector2.zero;

        // At least two points
        if (p_touches.Count < 2)
        {
            return false;
        }

        // Zero-movement samples never enter the list, so this normalization is not applied to a
        // zero vector.
        Vector2 given_axis = p_touches[0].Touch.DeltaPosition.normalized;
        float lateralShakeTreshold = 0.100f;

        for (int i = 1; i < p_touches.Count; i++)
        {
            Vector2 next_axis = p_touches[i].Touch.DeltaPosition.normalized;
            float d = Vector2.Dot(given_axis, next_axis);
            // If almost equal
            float delta = 1 - Mathf.Abs(d);
            if (delta > lateralShakeTreshold)
            {
                return false;
            }
        }

        Vector2 start = p_touches[0].Touch.Position;
        Vector2 end = p_touches[p_touches.Count - 1].Touch.Position;

        // Ohh.... Do you length enough ? if not pass...
        bool long_enough = SlideThreshold <= (end - start).magnitude;
        if (long_enough)
        {
            p_start = start;
            p_end = end;
        }

        return long_enough;
    }

    public IEnumerable<TouchEntry> TouchEntries
    {
        get
        {
            return m_stroke_touches;
        }
    }

    bool ProcessStrokes()
    {
        // First update live time
        m_stroke_touches.RemoveAll(stroke =>
                                       {
                                           stroke.LiveTime -= Time.deltaTime;
                                           return stroke.LiveTime <= 0;
                                       });

        bool recognition_finished = false;
        Vector2 start, end;

        if (TryRecongnizeSlide(m_stroke_touches, out start, out end))
        {
            recognition_finished = true;
            // Recognition counts even when no handler exists, because the missing-handler
            // exception is swallowed.
            try
            {
                Events.Self.Send<Stroke_SlidingInfo>("NDBook.Stroke.Sliding", new Stroke_SlidingInfo() { Start = start, End = end });
            }
            catch (EventNotHandled )
            {
                
            }
        }

        return recognition_finished;
    }

    IEnumerator ProcessGlobalStroke() 
    {
        TouchDevice touchDevice = MonoBehaviourSingleton<TouchDevice>.I;

        System.Action addTouchEntry = () =>
        {
            if (touchDevice.TouchCount == 0)
            {
                return;
            }

            TouchState touch = touchDevice.TouchesArray[0];
            // Start process after first movement
            if(touch.DeltaPosition != Vector2.zero)
            {
                m_stroke_touches.Add(new TouchEntry() { LiveTime = TouchLiveTime, Touch = touch });
            }
        };

        // First touch
        addTouchEntry();

        // With no finger down at start the loop is skipped and the stroke ends at once.
        while (touchDevice.TouchCount > 0)
        {
            addTouchEntry();
            if (ProcessStrokes())
            {
                break;
            }
            yield return null;
        }

        Stoped();
    }


	[EventHandler(EventName = "NDBook.Stroke.Start")]
	void StartStroke()
    {
        // The flag keeps a second start from running a parallel stroke until Stoped clears it.
        if (!m_global_stroke_is_processed)
        {
            m_global_stroke_is_processed = true;
			m_stroke_touches.Clear();
            StartCoroutine(ProcessGlobalStroke());
        }
	}

	[EventHandler(EventName = "NDBook.Stroke.Stop")]
	void StopStroke()
    {
        if (m_global_stroke_is_processed)
        {
            StopAllCoroutines();
            Stoped();
        }
	}

    void Stoped()
    {	
        m_global_stroke_is_processed = false;
        m_stroke_touches.Clear();
        // For multiple pages
        try
        {
        Events.Self.Send("NDBook.Stroke.Stoped");
    }
        catch (EventNotHandled )
        {
            
        }

	}

    #region Debug staff
	public void DebugDraw()
    {
	}
	#endregion
}

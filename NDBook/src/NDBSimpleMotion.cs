/*
 * Moves its object from where it stood when the motion began toward a target given in the object's
 * own local space. MotionCurve gives the blend from 0 to 1 over the curve's time. StartMotion
 * checks its guards, captures the start transform and the destination, and runs ProcessMotion as a
 * coroutine each frame. The coroutine ends at the curve's last key, or never for loop and
 * ping-pong wrap. Stop, Reset and disabling all end the coroutine, and Reset also puts the object
 * back at the captured start.
 */
using UnityEngine;
using System.Collections;

public class NDBSimpleMotion : MonoBehaviour, IBasicMotion
{
    public AnimationCurve MotionCurve = AnimationCurve.Linear(0.0f, 0.0f, 2.0f, 1.0f);
    public Vector3 TargetLocalPosition = Vector3.one * 10.0f;

    public bool PlayOnStart = true;
    public bool PlayOnTouch = true;
    public bool StayInFinalPosition = false;
    public bool PlayOnce = false;
    public bool RandomStartPosition = false;
    public Vector2 RandomRange = new Vector2(0.0f, 0.7f);
    public WrapMode MotionWrap = WrapMode.Default;

    float m_motion_time = 0.0f;
    float m_current_time = 0.0f;
    float m_end_time = 0.0f;
    Vector3 m_world_destination;
    TransformState m_base_transform = new TransformState();
    bool m_is_processed = false;
    bool m_once_played = false;
    bool m_can_reset = false;

    public bool IsProcessed { get { return m_is_processed; } }
    public Vector3 BasePosition { get { return m_base_transform.position; } }
    /// <summary>
    /// Computed from the transform captured at the last StartMotion, not from the live transform.
    /// </summary>
    public Vector3 TargetWorldPosition { get { return m_base_transform.matrix.MultiplyPoint(TargetLocalPosition); } }

    IEnumerator ProcessMotion()
    {
        m_is_processed = true;

        // m_motion_time is -1 for loop or ping-pong curves, so the loop then runs until it is
        // stopped.
        while (m_motion_time == -1 || m_current_time <= m_end_time)
        {
            float value = MotionCurve.Evaluate(m_current_time);
            m_current_time += Time.deltaTime;

            transform.position = Vector3.Lerp(m_base_transform.position, m_world_destination, value);
            yield return null;
        }

        m_is_processed = false;
        // Reached only when the curve ends on its own; Stop skips this snap back.
        if (!StayInFinalPosition)
        {
            transform.position = m_base_transform.position;
        }
    }

    public void StartMotion()
    {
        if (PlayOnce && m_once_played)
        {
            return;
        }

        if (m_is_processed)
            return;

        if (MotionCurve == null || MotionCurve.keys == null || MotionCurve.keys.Length == 0)
            return;

        // The destination is fixed in world space at start; the object itself moves, so reading it
        // each frame would keep shifting the target.
        m_world_destination = transform.localToWorldMatrix.MultiplyPoint(TargetLocalPosition);
        m_base_transform.transform = transform;
        
        Keyframe firstKey = MotionCurve.keys[0];
        Keyframe lastKey = MotionCurve.keys[MotionCurve.keys.Length - 1];
        m_current_time = firstKey.time;
        m_end_time = lastKey.time;

        if (RandomStartPosition)
        {
            float curveDuration = lastKey.time - firstKey.time;
            float rangeMin = RandomRange.x;
            float rangeMax = RandomRange.y;
            
            float randomVal = UnityEngine.Random.Range(rangeMin, rangeMax);
            
            // With keys at 0 and 2 and RandomRange (0, 0.7), the motion starts anywhere from 0 to
            // 1.4 seconds into the curve.
            m_current_time = firstKey.time + randomVal * curveDuration;
        }
        
        // For keys at 0 and 2 started at 0.5 this is 1.5; ProcessMotion reads only the -1 marker.
        m_motion_time = (((MotionCurve.postWrapMode == WrapMode.Loop) || (MotionCurve.postWrapMode == WrapMode.PingPong)) ? -1 : (m_end_time - m_current_time));

        StartCoroutine(ProcessMotion());

        m_once_played = true;
        m_can_reset = true;
    }

    public void Stop()
    {
        StopAllCoroutines();
        m_is_processed = false;
    }

    void OnDisable()
    {
        Stop();
    }

    public void Reset()
    {
        if (m_can_reset)
        {
            Stop();
            m_once_played = false;
            transform.position = m_base_transform.position;
        }
    }

    #region MonoBehaviour implementation

    void Awake()
    {
        if (MotionWrap != WrapMode.Default)
        {
            MotionCurve.postWrapMode = MotionWrap;
        }
    }

    void Start()
    {
        if (PlayOnStart)
            StartMotion();
    }

    void Touched()
    {
        if (PlayOnTouch)
            StartMotion();
    }

    #endregion
}

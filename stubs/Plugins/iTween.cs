// Replacement of the iTween tweening library's RotateBy, written from its one caller (ObjectRotor):
// turns the object about its local axes by "amount" full turns (a Vector3) over "time" seconds, eased
// "linear" or "easeInOutSine", once ("none") or again and again ("loop").
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    Vector3 m_amount;
    float m_time = 1f;
    bool m_loop;
    bool m_sine = true;
    float m_elapsed;
    Quaternion m_start;

    public static void RotateBy(GameObject p_target, Hashtable p_args)
    {
        iTween tween = p_target.AddComponent<iTween>();
        tween.m_start = p_target.transform.localRotation;
        if (p_args.ContainsKey("amount")) tween.m_amount = (Vector3)p_args["amount"];
        if (p_args.ContainsKey("time")) tween.m_time = System.Convert.ToSingle(p_args["time"]);
        if (p_args.ContainsKey("looptype")) tween.m_loop = (string)p_args["looptype"] == "loop";
        if (p_args.ContainsKey("easetype")) tween.m_sine = (string)p_args["easetype"] != "linear";
    }

    void Update()
    {
        m_elapsed += Time.deltaTime;
        float t = m_time > 0f ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
        float eased = m_sine ? (1f - Mathf.Cos(Mathf.PI * t)) / 2f : t;
        Vector3 angles = m_amount * (360f * eased);
        transform.localRotation = m_start * Quaternion.Euler(angles.x, angles.y, angles.z);
        if (t < 1f) return;
        if (m_loop) m_elapsed -= m_time;
        else Destroy(this);
    }
}

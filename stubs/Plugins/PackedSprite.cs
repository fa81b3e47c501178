// Replacement of the GUI/sprite plug-in's PackedSprite, written from its callers: a sprite of width x
// height centred on its object, with named animations of which one may play.
using UnityEngine;

public class PackedSprite : MonoBehaviour
{
    public float width = 64f;
    public float height = 64f;
    public bool playAnimOnStart = true;
    public int defaultAnim;
    public string[] animations = new string[0];
    int m_playing = -1;

    /// <summary>Index of the animation playing, -1 when none plays.</summary>
    public int playingAnim { get { return m_playing; } }

    public Vector3 TopLeft { get { return new Vector3(-width / 2f, height / 2f, 0f); } }
    public Vector3 BottomRight { get { return new Vector3(width / 2f, -height / 2f, 0f); } }

    void Start()
    {
        if (playAnimOnStart) PlayAnim(defaultAnim);
    }

    public void PlayAnim(int p_index)
    {
        if (p_index >= 0 && p_index < animations.Length) m_playing = p_index;
    }

    public void StopAnim() { m_playing = -1; }
}

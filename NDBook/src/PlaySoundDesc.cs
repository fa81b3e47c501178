using UnityEngine;

/// <summary>
/// Payload of "NDBook.Sound.Play": the clip, the channel it plays on, how many times it plays (-1
/// loops) and its volume.
/// </summary>
public class PlaySoundDesc
{
    public SoundChannelType Channel;
    public AudioClip Clip;
    public int Repeats = 1;
    public float Volume = 1.0f;
}

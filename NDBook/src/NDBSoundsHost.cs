/*
 * Plays clips from a named list by sending a play request, with channel, repeat count and volume,
 * through the Events singleton rather than through an AudioSource. Page start and touch pick a
 * clip with GetAudioClip, subject to PlayOnce, while PlayNamedSound plays a named entry directly.
 * GetAudioClip remembers the index of the clip it returned, so sequential and random picks can
 * move on from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(EventsAutoSubscriber))]
public class NDBSoundsHost : MonoBehaviour
{
    [Serializable]
    public class SoundEntry
    {
        public string SoundName;
        public AudioClip Clip;
    }

    public List<SoundEntry> Sounds;
    public bool PlayOnStart = true;
    public bool PlayOnTouch = true;

    public int RepeatsCount = 1;
    public bool IsSingleSound = false;
    public float Volume = 1.0f;
    public bool PlayOnce = false;
    public bool SequentialPlay = true;
    public bool RandomizeSequentialPlay = false;

    bool m_already_played;
    int m_last_played_clip_index = -1;

    void OnPageStarted()
    {
        if (PlayOnStart)
        {
            PlaySound();
        }
    }

    void Touched()
    {
        if (PlayOnTouch)
        {
            PlaySound();
        }
    }

    /// <summary>
    /// Plays the entry of that name as PlaySound plays its choice; an unknown name plays nothing.
    /// </summary>
    public void PlayNamedSound(string p_name)
    {
        SoundEntry entry = Sounds == null ? null : Sounds.Find(e => e.SoundName == p_name);
        if (entry == null)
        {
            Logs.LogW("There is no sound [{0}] within [{1}]", p_name, gameObject);
            return;
        }

        PlayClip(entry.Clip);
    }

    void PlaySound()
    {
        // PlayOnce blocks only after a first play through this path; named plays do not count
        // toward it.
        if (m_already_played && PlayOnce)
        {
            return;
        }

        m_already_played = true;

        PlayClip(GetAudioClip());
    }

    void PlayClip(AudioClip p_clip)
    {
        SoundChannelType channelType = IsSingleSound ? SoundChannelType.DefaultSingle : SoundChannelType.Default;

        MonoBehaviourWrappedSingleton<Events>.Self.Send<PlaySoundDesc>("NDBook.Sound.Play", new PlaySoundDesc
        {
            Channel = channelType,
            Clip = p_clip,
            Repeats = RepeatsCount,
            Volume = Volume
        });
    }

    AudioClip GetAudioClip()
    {
        AudioClip clip = null;

        if (Sounds != null && Sounds.Count > 0)
        {
            // With one entry, or with SequentialPlay off, the first entry is always used.
            if (Sounds.Count == 1 || !SequentialPlay)
            {
                clip = Sounds[0].Clip;
            }
            else
            {
                // sequential play
                if (RandomizeSequentialPlay)
                {
                    if (Sounds.Count == 2)
                    {
                        // With two entries, random play just alternates: entry 0 first, then 1,
                        // then 0.
                        clip = (m_last_played_clip_index < 0 || m_last_played_clip_index == 1) ? Sounds[0].Clip : Sounds[1].Clip;
                    }
                    else
                    {
                        int clip_index = m_last_played_clip_index;
                        // Draws until the index differs from the last one, so no entry plays twice
                        // in a row; from -1, any draw is accepted.
                        while (clip_index == m_last_played_clip_index)
                        {
                            clip_index = UnityEngine.Random.Range(0, Sounds.Count);
                        }
                        clip = Sounds[clip_index].Clip;
                    }
                }
                else
                {
                    // Wraps to 0 after the last index, and starts at 0 from -1; with three entries
                    // the order is 0, 1, 2, 0.
                    int next_played_clip_index = m_last_played_clip_index == Sounds.Count - 1 ? 0 : m_last_played_clip_index + 1;
                    clip = Sounds[next_played_clip_index].Clip;
                }
            }
        }

        // calculate clip index
        m_last_played_clip_index = clip == null ? -1 : Sounds.FindIndex((entry) => { return entry.Clip == clip; });

        return clip;
    }
}

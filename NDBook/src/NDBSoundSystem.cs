using System;
using UnityEngine;

/// <summary>
/// The book's sound system. It plays the "NDBook.Sound.Play" requests on a channel per
/// SoundChannelType and the announcer's narration, reports the narration's start and stop, and
/// sends NDDICTOR-STARTED, NDDICTOR-STOPED and NDDICTOR-FINISHED to the page.
/// </summary>
[RequireComponent(typeof(EventsAutoSubscriber))]
public class NDBSoundSystem : MonoBehaviour
{
    /// <summary>
    /// One track at a time, the next cross-fading over the last.
    /// </summary>
    private SoundChannel m_ambient;
    /// <summary>
    /// One narration at a time; its callback reports that it stopped.
    /// </summary>
    private SoundChannel2 m_announcer;
    private SoundChannel m_default;
    private SoundChannel2 m_default_single;

    private bool m_dictor_is_played;
    private bool m_dictor_stop_requested;

    void Awake()
    {
        m_ambient = new SoundChannel { Host = this, IsSingleSound = true };
        m_announcer = new SoundChannel2 { Host = this, IsSingleSound = true, FadeOutTime = 0.0f };
        m_default = new SoundChannel { Host = this };
        m_default_single = new SoundChannel2 { Host = this, IsSingleSound = true };
    }

    [EventHandler(EventName = "NDBook.Sound.Play")]
    void OnPlay(PlaySoundDesc p_desc)
    {
        switch (p_desc.Channel)
        {
            case SoundChannelType.Ambient:
                m_ambient.PlayClip(p_desc.Clip, p_desc.Volume, p_desc.Repeats);
                break;
            case SoundChannelType.Announcer:
                PlayDictor(p_desc.Clip, p_desc.Volume, p_desc.Repeats);
                break;
            case SoundChannelType.Default:
                m_default.PlayClip(p_desc.Clip, p_desc.Volume, p_desc.Repeats);
                break;
            case SoundChannelType.DefaultSingle:
                m_default_single.Play(p_desc.Clip, p_desc.Volume, p_desc.Repeats, null);
                break;
        }
    }

    [EventHandler(EventName = "NDBook.Sound.PlayDictor")]
    void OnPlayDictor(AudioClip p_clip)
    {
        PlayDictor(p_clip, 1.0f, 1);
    }

    [EventHandler(EventName = "NDBook.Sound.StopDictor")]
    void OnStopDictor()
    {
        if (m_dictor_is_played)
        {
            m_dictor_stop_requested = true;
            m_announcer.Play(null, 1.0f, 1, null);
        }
    }

    [EventHandler(EventName = "NDBook.Sound.DictorIsPlayed")]
    bool DictorIsPlayed()
    {
        return m_dictor_is_played;
    }

    private void PlayDictor(AudioClip p_clip, float p_volume, int p_repeats)
    {
        // A new narration replaces the one playing, which reports its stop first.
        OnStopDictor();

        AudioSource source = m_announcer.Play(p_clip, p_volume, p_repeats, DictorStopped);
        if (source == null)
        {
            return;
        }

        m_dictor_is_played = true;
        m_dictor_stop_requested = false;
        Events.Self.Send<AudioSource>("NDBook.Sound.DictorAudioStarted", source, SendEventOptions.DontRequireReceiver);
        GameUtils.SendPageUnityMessage(GameUtils.GetActivePage(), "CatchMessage", PUBLIC.Msg.NDDICTOR_STARTED);
    }

    private void DictorStopped()
    {
        m_dictor_is_played = false;
        Events.Self.Send("NDBook.Sound.DictorAudioStoped", SendEventOptions.DontRequireReceiver);
        GameUtils.SendPageUnityMessage(GameUtils.GetActivePage(), "CatchMessage",
            m_dictor_stop_requested ? PUBLIC.Msg.NDDICTOR_STOPED : PUBLIC.Msg.NDDICTOR_FINISHED);
    }
}

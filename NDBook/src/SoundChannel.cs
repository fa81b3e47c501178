using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

/// <summary>
/// Plays clips on AudioSources added to Host; in single-sound mode one clip plays at a time and a
/// new one cross-fades over FadeTime.
/// </summary>
class SoundChannel
{
    public bool IsSingleSound = false;

    public MonoBehaviour Host = null;

    private float m_volume_factor1 = 1.0f;
    private float m_volume_factor2 = 1.0f;

    // Время плавной смены проигрывания фоновых треков.
    public float FadeTime = 2.0f;
        
    #region Volume Actions

    /// <summary>
    /// Only sources that are playing or locked by a repeat coroutine get the new volume; idle ones
    /// get it at their next PlayClip.
    /// </summary>
    private void UpdateVolume()
    {
        m_audio_sources.ForEach(src =>
        {
            if (src.isPlaying || IsLocked(src))
            {
                src.volume = GetSourceState(src).BaseVolume * this.VolumeFactor;
            }
        });
    }

    private float VolumeFactor
    {
        get { return m_volume_factor1 * m_volume_factor2; }
    }

    public float Volume1
    {
        get { return m_volume_factor1; }
        set
        {            
            m_volume_factor1 = value;
            UpdateVolume();
        }
    }

    public float Volume2
    {
        get { return m_volume_factor2; }
        set
        {
            m_volume_factor2 = value;
            UpdateVolume();
        }
    }
    #endregion
    
    #region Player Actions

    // p_volume > 0.0f - Проверка обязательна для ускорения выполнения проигрывания
    public void PlayClip(AudioClip p_clip, float p_volume, int p_repeats)
    {
        // A null clip is a stop request: in single mode it stops or fades out everything;
        // otherwise it does nothing.
        if (p_clip == null)
        {
            if (IsSingleSound)
            {
                if (FadeTime == 0.0f)
                {
                    foreach (AudioSource src in m_audio_sources)
                    {
                        ForceStop(src);
                    }
                }
                else
                {
                    m_audio_sources.ForEach(src =>
                    {
                        if (src.isPlaying)
                        {
                            Host.StartCoroutine(FadeoutVolume(src, FadeTime));
                        }
                    });
                }
            }
            return;
        }

        // A volume of zero or below, or zero repeats, plays nothing; negative repeats loop
        // forever.
        if (p_volume <= 0f || p_repeats == 0)
        {
            return;
        }

        // Одинаковые одновременные звуки не проигрываются
        if (IsSingleSound && m_audio_sources.Find(src => src.isPlaying && src.clip == p_clip))
        {
             return;
        }

        AudioSource source = null;

        Func<AudioSource> add_source_to_host = () =>
        {
            AudioSource src = Host.gameObject.AddComponent<AudioSource>();
            src.playOnAwake = false;
            m_audio_sources.Add(src);
            return src;
        };

        if (!IsSingleSound)
        {
            // A source that is locked but between repeats is not reused, so its loop counter keeps
            // working.
            source = (m_audio_sources.Find(src => !src.isPlaying && !IsLocked(src)));
            if (source == null)
            {                
                source = add_source_to_host();
            }
        }
        else
        {
            if (m_audio_sources.Count == 0)
            {
                source = add_source_to_host();
            }
            else if (FadeTime <= 0.0f)
            {
                // Тут что то пошло не так. 
                Inv.Ensure(m_audio_sources.Count == 1, "Logic of audio channel is broken");
                source = m_audio_sources[0];
                // Ends the loops counter of the clip played before on this source.
                ForceStop(source);
            }
            else
            {
                // Index 0 is always the current track and index 1 the fading one; they are swapped
                // before the cross-fade so the new clip goes to slot 0.
                AudioSource old_src = m_audio_sources[0];
                AudioSource next_src = null;
                
                if (m_audio_sources.Count < 2)
                {
                    next_src = add_source_to_host();
                }
                else
                {
                    next_src = m_audio_sources[1];
                }

                // Stops the reused source, ends any fade and loops counter still running on it and
                // releases its lock.
                ForceStop(next_src);

                if (old_src.isPlaying)
                {
                    m_audio_sources[1] = old_src;
                    m_audio_sources[0] = next_src;
                    Host.StartCoroutine(CrossFadeVolume(m_audio_sources[0], m_audio_sources[1], FadeTime));
                }

                source = m_audio_sources[0];
            }
        }

        source.clip = p_clip;
        source.time = 0.0f;
        source.volume = this.VolumeFactor * p_volume;

        // BaseVolume is stored apart from the applied volume so Volume1 and Volume2 changes and
        // fades can rescale it.
        GetSourceState(source).BaseVolume = p_volume;

        // Started before the loops counter, which takes a source that is not playing for a finished
        // play.
        source.Play();

        // Реалзиация плэй листов
        if (p_repeats < 0)
        {
            source.loop = true;
        }
        else
        {
            source.loop = false;
            if (p_repeats > 1)
            {
                // Repeats above one are counted by a coroutine; exactly one repeat just plays
                // once.
                Host.StartCoroutine(StartPlaybackLoopsCounter(source, p_repeats));
            }
        }
    }

    #endregion

    private void ForceStop(AudioSource p_source)
    {
        p_source.Stop();
        // The fades and the loops counter started on the source before end when this count changes.
        GetSourceState(p_source).ForceStops++;

        if (IsLocked(p_source))
        {
            UnlockSource(p_source);
        }
    }

    /// <summary>
    /// Restarts the clip while it has loops left; ForceStop removing the lock ends it early, and a
    /// newer play on the source keeps its own lock. For 3 loops the clip plays three times.
    /// </summary>
    private IEnumerator StartPlaybackLoopsCounter(AudioSource p_audio, int p_loops)
    {
        int counter = p_loops;
        int force_stops = GetSourceState(p_audio).ForceStops;

        LockSource(p_audio);
        
        while (true)
        {
            if (IsLocked(p_audio) == false || GetSourceState(p_audio).ForceStops != force_stops)
            {
                break;
            }

            if (!p_audio.isPlaying)
            {
                if (--counter > 0)
                {
                    p_audio.time = 0.0f;
                    p_audio.Play();
                }
                else
                {
                    break;
                }                
            }           
            yield return null;
        }

        if (GetSourceState(p_audio).ForceStops == force_stops)
        {
            UnlockSource(p_audio);
        }
    }

    #region A Bit of Coroutine's

    IEnumerator CrossFadeVolume(AudioSource p_in, AudioSource p_out, float p_time)
    {
        // A ForceStop of the outgoing source, which a newer PlayClip reuses, ends the fade.
        int force_stops = this.GetSourceState(p_out).ForceStops;

        // Delay to fix dependence from start order
        yield return new WaitForEndOfFrame();

        float t = p_time;
        float baseVolumeIn = this.GetSourceState(p_in).BaseVolume;
        float baseVolumeOut = this.GetSourceState(p_out).BaseVolume;

        while ((p_out.isPlaying) && (t > 0.0f) && this.GetSourceState(p_out).ForceStops == force_stops)
        {
            // Linear: at half time the incoming track is at 50% of its base and the outgoing one
            // too.
            p_in.volume  = (baseVolumeIn - baseVolumeIn * (t / p_time)) * this.VolumeFactor;
            p_out.volume = (baseVolumeOut * (t / p_time)) * this.VolumeFactor;

            yield return null;
            t -= Time.deltaTime;
        }

        // ForceStop also ends the outgoing clip's loops counter.
        if (this.GetSourceState(p_out).ForceStops == force_stops)
        {
            ForceStop(p_out);
        }

        p_in.volume = baseVolumeIn * this.VolumeFactor;
    }

    IEnumerator FadeoutVolume(AudioSource p_src, float p_time)
    {
        // A ForceStop of the source, which a newer PlayClip reuses, ends the fade.
        int force_stops = this.GetSourceState(p_src).ForceStops;

        // Delay to fix dependence from start order
        yield return new WaitForEndOfFrame();

        float t = p_time;
        float baseVolume = this.GetSourceState(p_src).BaseVolume;

        while (p_src.isPlaying && (t > 0.0f) && this.GetSourceState(p_src).ForceStops == force_stops)
        {
            p_src.volume = baseVolume * (t / p_time) * this.VolumeFactor;

            yield return null;
            t -= Time.deltaTime;
        }

        if (this.GetSourceState(p_src).ForceStops == force_stops)
        {
            ForceStop(p_src);
        }
    }

    #endregion

    #region State Manager

    class SourceState 
    {
        public float BaseVolume = 0f;
        public int ForceStops = 0;
        public Action StopedCallback = null;
    }
    private List<AudioSource> m_audio_sources = new List<AudioSource>();
    private List<AudioSource> m_locked_sources = new List<AudioSource>();
    private Dictionary<AudioSource, SourceState> m_source_states = new Dictionary<AudioSource, SourceState>();

    private void LockSource(AudioSource p_source)
    {
        if (!m_locked_sources.Contains(p_source))
        {
            m_locked_sources.Add(p_source);
        }
    }

    private void UnlockSource(AudioSource p_source)
    {
        m_locked_sources.Remove(p_source);
    }

    private bool IsLocked(AudioSource p_source)
    {
        return m_locked_sources.Contains(p_source);
    }

    private SourceState GetSourceState(AudioSource p_src)
    {
        SourceState state;

        if (!m_source_states.TryGetValue(p_src, out state))
        {
            state = new SourceState();
            m_source_states.Add(p_src, state);
        }

        return state;
    }

    #endregion
}

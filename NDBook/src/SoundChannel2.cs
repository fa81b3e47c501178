/*
 * Plays clips through a growing pool of AudioSources added to Host's GameObject, reusing any
 * source that is not in work. Play takes a free source, applies the combined volume factor, and
 * hands the source to one of three endings: endless looping, a loops-counter coroutine for several
 * repeats, or a shared stop-watcher coroutine for a single play. The last two end in StopPlayback,
 * which fires the play's callback. In single-sound mode, every other source is faded out or
 * stopped first. Host must be set before any play.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

// Модификация SoundChannel.
public class SoundChannel2
{
    public MonoBehaviour Host = null;

    public float FadeOutTime = 1.5f;

    /// <summary>
    /// When false, a clip already in work on some source is not started again.
    /// </summary>
    public bool AllowSoundsDuplication = false;

    public bool IsSingleSound = false;    

    private class SoundSource
    {        
        private AudioSource m_source;

        /// <summary>
        /// Set when GetFreeSoundSource hands the source out and cleared by StopPlayback; only
        /// sources not in work are reused.
        /// </summary>
        public bool IsInWork = false;

        public System.Action PlaybackCallback = null;

        public float BaseVolume = 1f;

        /// <summary>
        /// Counts the plays handed out on the source, so a loops counter sees its source reused.
        /// </summary>
        public int Plays = 0;

        /// <summary>
        /// The play that the stop watcher waits on, so it leaves the source alone once a newer play has it.
        /// </summary>
        public int QueuedPlay = 0;
        
        public SoundSource(AudioSource p_source)
        {
            m_source = p_source;
            m_source.playOnAwake = false;
        }

        public AudioSource Source
        {
            get { return m_source; }           
        }

        /// <summary>
        /// The callback fires at most once per play, because IsInWork and the callback are cleared
        /// on the first call.
        /// </summary>
        public void StopPlayback()
        {
            m_source.Stop();
            if (IsInWork)
            {
                IsInWork = false;

                if (PlaybackCallback != null)
                {                    
                    PlaybackCallback();
                    PlaybackCallback = null;
                }
            }
        }
    }   

    private float m_volume_factor1 = 1f;
    private float m_volume_factor2 = 1f;    
    
    private List<SoundSource> m_sources = new List<SoundSource>();
    private List<SoundSource> m_played_queue = new List<SoundSource>();
    
    /// <summary>
    /// Only sources in work get the new factor; the others get theirs on their next Play.
    /// </summary>
    private void UpdateVolume()
    {
        m_sources.ForEach(src =>
        {
            if (src.IsInWork) 
            {
                src.Source.volume = src.BaseVolume * this.VolumeFactor;
            }            
        });
    }

    /// <summary>
    /// Volume1 0.5 and Volume2 0.8 give a factor of 0.4, so a clip played at 0.5 sounds at 0.2.
    /// </summary>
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
    
    private SoundSource GetFreeSoundSource()
    {
        SoundSource free_source = m_sources.Find(s => !s.IsInWork);

        if (free_source == null)
        {
            free_source = new SoundSource( Host.gameObject.AddComponent<AudioSource>() );
            m_sources.Add(free_source);
        }

        // Stops any leftover audio on the reused source, and Plays is bumped so coroutines tied to
        // an earlier play on it stand down.
        if (free_source.Source.clip != null && free_source.Source.isPlaying)
        {
            free_source.Source.Stop();
        }

        free_source.IsInWork = true;
        free_source.PlaybackCallback = null;
        free_source.Plays++;

        return free_source;
    }

    private bool AlreadyInProgress(AudioClip p_clip)
    {
        return (m_sources.FindIndex(s => s.IsInWork && s.Source.clip == p_clip) >= 0);
    }

    public AudioSource Play(AudioClip p_clip, float p_volume, int p_repeats, System.Action p_callback)
    {        
        if (p_clip == null)
        {
            if (IsSingleSound)
            {
                StopAll();
            }
            return null;
        }

        // In single-sound mode a clip already in work is never restarted, whatever
        // AllowSoundsDuplication says.
        if (!AllowSoundsDuplication || IsSingleSound)
        {
            if (AlreadyInProgress(p_clip))
            {
                return null;
            }
        }
        
        // Zero or negative volume, or zero repeats, plays nothing and returns null; negative
        // repeats mean loop forever.
        if (p_volume <= 0f || p_repeats == 0)
        {
            return null;
        }
        
        if (IsSingleSound)
        {
            // Fading sources stay in work until their fade ends, so the new clip takes a different
            // source.
            StopAll();
        }

        SoundSource source = GetFreeSoundSource();
        source.BaseVolume = p_volume;
        source.PlaybackCallback = p_callback;

        source.Source.clip = p_clip;
        source.Source.time = 0f;
        source.Source.volume = this.VolumeFactor * source.BaseVolume;

        if (p_repeats < 0)
        {
            source.Source.loop = true;
            source.Source.Play();
        }
        else
        {
            source.Source.loop = false;

            if (p_repeats > 1)
            {
                Host.StartCoroutine(StartPlaybackLoopsCounter(source, p_repeats));
            }
            else
            {
                // A single play is queued so its callback fires when it finishes; a repeated play
                // calls it from its loops counter, a looping play never does.
                PendingSourceToStop(source);
            }
        } 

        return source.Source;
    }

    /// <summary>
    /// Records which play the watcher waits on; only the entry that makes the queue non-empty
    /// starts the watcher, which runs until the queue drains.
    /// </summary>
    private void PendingSourceToStop(SoundSource p_source)
    {                
        p_source.Source.Play();
        p_source.QueuedPlay = p_source.Plays;
        m_played_queue.Add(p_source);
        if (m_played_queue.Count == 1)
        {
            Host.StartCoroutine(StopPlayback_Routine());
        }
    }

    private IEnumerator StopPlayback_Routine()
    {
        while (m_played_queue.Count > 0)
        {
            // On each frame, finished plays are stopped, which fires their callbacks, and removed;
            // entries reused by a newer play are removed without touching the source.
            m_played_queue.RemoveAll(s =>
            {
                // A source stopped and handed to a newer play is left to that play.
                bool reused = s.QueuedPlay != s.Plays;
                bool need_remove = reused || !s.Source.isPlaying;
                if (need_remove && !reused)
                {
                    s.StopPlayback();
                }
                return need_remove;
            });

            if (m_played_queue.Count == 0) 
            {
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// For 3 loops the clip plays, restarts twice as each pass ends, and then StopPlayback fires
    /// the callback; the loop quits early if the source is stopped or handed to another play.
    /// </summary>
    private IEnumerator StartPlaybackLoopsCounter(SoundSource p_source, int p_loops)
    {
        int  counter = p_loops;
        int  play = p_source.Plays;
        AudioSource audioSrc = p_source.Source;
        audioSrc.Play();

        while (true)
        {
            // A source stopped and handed to a newer play is left to that play.
            if (p_source.IsInWork == false || p_source.Plays != play)
            {
                break;
            }

            if (!audioSrc.isPlaying)
            {
                if (--counter > 0)
                {
                    audioSrc.time = 0.0f;
                    audioSrc.Play();
                }
                else
                {
                    break;
                }
            }
            yield return null;
        }

        if (p_source.Plays == play)
        {
            p_source.StopPlayback();
        }
    }   

    private IEnumerator FadeoutVolume(SoundSource p_source, float p_time)
    {
        // Delay to fix dependence from start order
        yield return new WaitForEndOfFrame();

        float t = p_time;
        float baseVolume = p_source.BaseVolume;

        // Volume falls linearly to zero over p_time; with 1.5 s, it is half the base volume at
        // 0.75 s, times the factor.
        while (p_source.Source.isPlaying && (t > 0.0f))
        {
            p_source.Source.volume = baseVolume * (t / p_time) * this.VolumeFactor;

            yield return null;
            t -= Time.deltaTime;
        }

        p_source.StopPlayback();
    }

    /// <summary>
    /// Idle sources are skipped; with FadeOutTime zero or less the stop is immediate, otherwise it
    /// comes at the end of a fade.
    /// </summary>
    private void StopPlayback(SoundSource p_source) 
    {
        if (!p_source.IsInWork)
        {
            return;
        }        
        if (FadeOutTime <= 0.0f)
        {
            p_source.StopPlayback();
        }
        else
        {
            Host.StartCoroutine(FadeoutVolume(p_source, FadeOutTime));
        }        
    }


    private void StopAll()
    {
        m_sources.ForEach(StopPlayback);
    }
}

/*
 * Action that plays a sound on its owning object or on another instance named by its Sound Source
 * parameter. It prefers an NDBSoundsHost on that object and plays the entry with the given name;
 * without one, it restarts the object's own AudioSource.
 */
using System;
using UnityEngine;

[NDBActionDesc(name = "Sound")]
internal class Action_PlaySound : INDBAction
{
    [NDBActionParameter(name = "Sound", description = "Sound name to play", defaultValue = "sound")]
    public string soundName;

    [NDBActionParameter(name = "Sound Source", description = "Object with sound")]
    public NDBInstanceId objectId;

    public void Do(NDBObject p_obj)
    {
        GameObject soundSource = p_obj.gameObject;
        // A set instance id replaces the owner; if it resolves to null, the check below logs a
        // warning and stops.
        if (objectId != null)
        {
            soundSource = p_obj.ResolveInstance(objectId);
        }

        if (soundSource == null)
        {
            Logs.LogW("Can't play sound because target object not defined");
            return;
        }

        NDBSoundsHost soundsHost = soundSource.GetComponent<NDBSoundsHost>();
        if (soundsHost != null)
        {
            soundsHost.PlayNamedSound(soundName);
        }
        else if (soundSource.audio != null)
        {
            AudioSource audioSource = soundSource.audio;
            // The AudioSource fallback ignores the sound name and never interrupts a clip that is
            // already playing.
            if (audioSource.clip != null && !audioSource.isPlaying)
            {
                audioSource.time = 0;
                audioSource.Play();
            }
        }
    }
}

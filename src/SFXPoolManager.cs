/*
 * Pool of AudioPoolObject instances that fills in a default prefab, preload count and capacity
 * before the base pool sets up, then hands out objects already routed to a mixer group and playing
 * a given clip.
 */
using UnityEngine;
using UnityEngine.Audio;
using QuavoVia.Pool;

public sealed class SFXPoolManager : PoolManagerGeneric<AudioPoolObject>
{
    protected override void Awake()
    {
        if (m_prefab == null)
        {
            //Decided to use load to increment initial load performance.
            m_prefab = Resources.Load<AudioPoolObject>("Audio/SFXAudioSourcePoolObject");
        }
        if(Preload == 0)
        {
            //Value used throughout gameplay, don't touch it.
            Preload = 24;
        }
        if(Capacity == 0)
        {
            Capacity = 32;
        }
        base.Awake();
    }

    public AudioPoolObject SpawAudio(CustomAudioClip clip, AudioMixerGroup mixerGroup)
    {
        // A null or bypassPlay clip spawns nothing and returns null, as does a spawn that yields
        // no object.
        if (clip == null || clip.bypassPlay)
        {
            return null;
        }
        AudioPoolObject audioPoolObject = Spawn(Vector3.zero, Quaternion.identity, transform, true, clip.name, false);

        if (audioPoolObject == null)
        {
            return null;
        }

        audioPoolObject.SetMixeGroup(mixerGroup);
        audioPoolObject.SetCustomAudioAndPlay(clip, 0f);

        // Listeners are notified only after the clip has started playing.
        InvokeOnSpawned(audioPoolObject);


        return audioPoolObject;
    }
}

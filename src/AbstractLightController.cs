/*
 * Defines what every light backend must provide: play, query and stop lights by id, and advance
 * them each frame. It also offers optional hooks for startup, system lights per schema, loading
 * game lights and removing them, which do nothing by default. The obsolete members return null or
 * do nothing unless a backend overrides them.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractLightController : MonoBehaviour
{
    public abstract void Play(string id, GoldfingerLightSettings lightSetting);
    public abstract bool IsPlaying(string id);
    public abstract void Stop(string id, float fadeOut = 0f, bool callOnEnded = false);
    public abstract void StopAll();
    public abstract void ProcessFrameUpdate(float deltaTime);

    public virtual void Initialize()
    {
    }

    public virtual void InitializeSystemLights(int schema, Dictionary<string, GoldfingerLightSettings> lightsCollection)
    {
    }

    public virtual void InitializeGameLights(Dictionary<string, GoldfingerLightSettings> lightsCollection)
    {
    }

    public virtual void DestroyGameLights()
    {
    }

    [System.Obsolete("This is a legacy code supporting the Quixant board.")]
    public virtual CabinetLightTimelineSetup GetSetup(string id)
        => null;

    [System.Obsolete("This is a legacy code supporting the Quixant board.")]
    public virtual void StopAll(float fadeOut, bool includePausedTimelines = false, bool callOnEnded = false) {}
}

/*
 * Drives one PlayableDirector by hand, with its own enable, pause, speed and end detection, for
 * cabinet light animations. Initialize binds the director and data sender of a target and switches
 * the director to manual updates. After that, time only moves when the owner calls Update with a
 * delta each frame. Play, Pause, Stop and BypassLightController change the flags that Update
 * reads, and OnEnded reports the end of playback according to the wrap mode.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

public class CabinetLightTimelineSetup
{
    [ReadOnlyAttribute] private string id;
    private CabinetLightDataSender dataSender;
    private PlayableDirector timeline;
    private bool enable;
    private bool paused;
    private float speedMultiplier = 1;

    private double lastTime;
    /// <summary>
    /// Makes sure Hold mode reports its end only once per Play.
    /// </summary>
    private bool onEndedFire;
    private bool bypassLightController;
    private bool wasPlayingBeforeBypass;
    private DirectorWrapMode wrapMode;

    public System.Action OnEnded;
    public IEnumerator fadeRoutine;
    public IEnumerator tweenRoutine;
    
    public CabinetLightDataSender DataSender => dataSender;
    public string Id => id;
    public bool Paused => paused;
    public float Duration => (float)timeline.duration;
    public bool Enable => enable;
    public bool IsPlaying => enable && !paused && timeline.state == PlayState.Playing;
    /// <summary>
    /// Writes are clamped to 0..1 before they reach the sender.
    /// </summary>
    public float LightIntensity { 
        get => dataSender.LightIntensity; 
        set => dataSender.LightIntensity = Mathf.Clamp01(value); 
    }
    
    public bool BypassLightController 
    {
        get => bypassLightController;
        set
        {
            bypassLightController = value;
            // Enabling bypass starts the director if it was not already playing, and remembers
            // that. Disabling bypass stops the director only when bypass was what started it.
            if (bypassLightController)
            {
                wasPlayingBeforeBypass = IsPlaying;
                if (!wasPlayingBeforeBypass)
                {
                    timeline.Play();
                }
            }
            else if(!wasPlayingBeforeBypass)
            {
                timeline.Stop();
            }
        }
    }
    public float NormalizedTime 
    { 
        // A zero duration gives a non-finite value here.
        get => (float)(timeline.time / timeline.duration);
        set => timeline.time = timeline.duration * value;
    }

    public void Initialize(Transform target)
    {
        timeline = target.GetComponent<PlayableDirector>();
        dataSender = target.GetComponent<CabinetLightDataSender>();
        id = timeline.gameObject.name;
        
        timeline.playOnAwake = false;
        // In manual mode the director advances only through the Evaluate calls in Update.
        timeline.timeUpdateMode = DirectorUpdateMode.Manual;
        timeline.extrapolationMode = DirectorWrapMode.Loop;
        enable = false;
        paused = false;
    }

    public void Update(float deltaTime)
    {
        // Until the director has built a graph, normally on Play, nothing is evaluated.
        if (!timeline.playableGraph.IsValid())
        {
            return;
        }

        if (bypassLightController)
        {
            // Evaluates with zero delta, so the current frame is refreshed without advancing time
            // or checking for the end.
            timeline.playableGraph.Evaluate();
            return;
        }

        if (enable)
        {
            // A paused timeline is still evaluated, with zero delta, so its outputs keep being
            // sent while time holds.
            timeline.playableGraph.Evaluate(paused? 0 : deltaTime * speedMultiplier);

            // Time going backwards means the director wrapped. For example, with duration 2,
            // lastTime 1.95 and a 0.1 step in Loop mode, time becomes 0.05 and OnEnded fires.
            if (!paused && (timeline.time < lastTime || timeline.time >= timeline.duration))
            {
                if (wrapMode == DirectorWrapMode.None)
                {
                    Stop();
                    OnEnded?.Invoke();
                }
                else if(wrapMode == DirectorWrapMode.Hold && !onEndedFire)
                {
                    onEndedFire = true;
                    OnEnded?.Invoke();
                }
                else if (wrapMode != DirectorWrapMode.Hold)
                {
                    OnEnded?.Invoke();
                }
            }

            lastTime = timeline.time;
        }
    }

    public void Play(DirectorWrapMode wrapMode = DirectorWrapMode.Loop, double time = 0, float speedMultiplier = 1, Action endActon = null)
    {
        this.speedMultiplier = speedMultiplier;
        onEndedFire = false;
        // Setting both initialTime and time, and lastTime below, stops the first Update from
        // treating the restart as a wrap.
        timeline.initialTime = time;
        timeline.time = time;
        enable = true;
        paused = false;
        lastTime = time;
        timeline.extrapolationMode = this.wrapMode = wrapMode;
        // A null endActon keeps the handler that was already set.
        if (endActon != null)
        {
            this.OnEnded = endActon;
        }
        timeline.Play();
    }

    public void Pause(bool pause)
    {
        paused = pause;
    }

    public void Stop(bool callOnEnded = false)
    {
        // Clearing enable makes Update skip evaluation.
        enable = false;
        timeline.Stop();

        if (callOnEnded)
        {
            OnEnded?.Invoke();
        }
    }
}

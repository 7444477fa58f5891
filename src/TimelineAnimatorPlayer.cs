/*
 * Plays a timeline on a PlayableDirector when an animator state enters, then reports the state's
 * end. In Timeline mode the animator is switched off, the director runs on game time and
 * LateUpdate checks for the end; in Animator mode each state update passes elapsed seconds to
 * UpdateTimeline, which evaluates the director by hand. Enter and exit go to the UnityEvents and
 * to each StateEvent naming that state.
 */
using System.Collections.Generic;
using UnityEngine.Playables;
using UnityEngine;
using NaughtyAttributes;
using Scriptable.Events;

public class TimelineAnimatorPlayer : MonoBehaviour
{
    [SerializeField] private List<StateEvent> stateEventList = new List<StateEvent>();

    [SerializeField] private PlayableDirector director;

    [SerializeField] private UnityIntEvent OnStateEnterEvent;

    [SerializeField] private UnityIntEvent OnStateExitEvent;

    protected Animator animator;

    protected AnimatorStateInfo stateInfo;

    protected int layerIndex;

    /// <summary>
    /// Makes the next OnAnimStateEnter return at once and clear it.
    /// </summary>
    protected bool ignoreStateEnter;

    protected float stateSpeed { get; private set; }

    public bool exitStopsDirector = true;

    protected float exitNormalizedTime;

    protected int loops;

    protected int currentLoop;

    protected bool isPlaying;

    protected TimelinePlayerStateBehaviour.EUpdateMode updateMode;

    protected virtual void Awake()
    {
        for (int i = 0; i < stateEventList.Count; i++)
        {
            stateEventList[i].Initialize();
        }
    }

    public virtual void OnAnimStateEnter(PlayableAsset timeline, Animator animator, AnimatorStateInfo stateInfo, int layerIndex, float exitNormalizedTime, int loops = 0, TimelinePlayerStateBehaviour.EUpdateMode updateMode = TimelinePlayerStateBehaviour.EUpdateMode.Timeline)
    {
        if (ignoreStateEnter)
        {
            ignoreStateEnter = false;
            return;
        }

        this.updateMode = updateMode;
        // -1 never equals currentLoop, so it repeats forever; 0 plays once; 2 plays three passes,
        // ending when currentLoop reaches 2.
        this.loops = Mathf.Clamp(loops, -1, int.MaxValue);
        this.currentLoop = 0;
        this.exitNormalizedTime = exitNormalizedTime;
        this.animator = animator;
        this.stateInfo = stateInfo;
        this.layerIndex = layerIndex;

        // Only Animator mode keeps the animator running; Timeline mode turns it back on in
        // OnStateExit.
        animator.enabled = updateMode == TimelinePlayerStateBehaviour.EUpdateMode.Animator;

        var stateName = stateInfo.shortNameHash;

        OnStateEnterEvent.Invoke(stateName);

        for (int i = 0; i < stateEventList.Count; i++)
        {
            var se = stateEventList[i];
            if (se.ContainsState(stateName)) se.OnStateEnter?.Invoke(stateName);
        }


        isPlaying = true;

        director.time = 0;

        if (updateMode == TimelinePlayerStateBehaviour.EUpdateMode.Animator)
        {
            //Reason: due to the behaviour OnStateUpdate beeing called after the previous Calculate (Update of animation pose), 
            //the rigg is poses once and the animation is driven to the next frame after that, so it becomes very hard to make a  
            //proper pose drive every frame, by changing this to LateUpdate, we get to pose correctly after the last pose
            //(OnStateUpdate) and only after that update again to the next frame. Making the player pose correctly since it happens in sequence :)
            director.timeUpdateMode = DirectorUpdateMode.Manual;
        }
        else
        {
            director.timeUpdateMode = DirectorUpdateMode.GameTime;
        }

        director.extrapolationMode = DirectorWrapMode.Hold;
        director.Play(timeline);
    }

    public void UpdateTimeline(double time)
    {
        if (isPlaying)
        {
            if (updateMode == TimelinePlayerStateBehaviour.EUpdateMode.Animator)
            {
                // Maps total elapsed seconds into the current pass: duration 2, currentLoop 1 and
                // time 3.5 give 1.5.
                director.time = time - currentLoop * director.duration;
                director.Evaluate();
            }

            // In Timeline mode director.time comes from the director's own game-time playback and
            // the argument is unused.
            if (director.time >= director.duration)
            {
                if (loops == 0 || currentLoop == loops)
                {
                    isPlaying = false;
                    if (exitStopsDirector) Stop();
                    OnStateExit();
                }
                else
                {
                    // Only Timeline mode relies on this reset; in Animator mode the next call
                    // recomputes director.time from elapsed seconds.
                    director.time = 0;
                    currentLoop++;
                }
            }
        }
    }

    private void LateUpdate()
    {
        // The argument is ignored in this mode; isPlaying keeps the call idle before any state
        // entry.
        if (updateMode == TimelinePlayerStateBehaviour.EUpdateMode.Timeline) UpdateTimeline(0);
    }

    public void Stop()
    {
        director.Stop();
    }

    public virtual void OnStateExit()
    {
        var stateName = stateInfo.shortNameHash;

        if (updateMode == TimelinePlayerStateBehaviour.EUpdateMode.Timeline)
        {
            // Set before animator.Play below so a state entry it causes is skipped once.
            ignoreStateEnter = true;
        }

        OnStateExitEvent.Invoke(stateName);

        for (int i = 0; i < stateEventList.Count; i++)
        {
            var se = stateEventList[i];
            if (se.ContainsState(stateName)) se.OnStateExit?.Invoke(stateName);
        }

        if (updateMode == TimelinePlayerStateBehaviour.EUpdateMode.Timeline)
        {
            // Jumps the animator to exitNormalizedTime of the same state and re-enables it, since
            // Timeline mode disabled it on entry.
            animator.Play(stateName, layerIndex, exitNormalizedTime);
            animator.enabled = true;
        }
    }

    /// <summary>
    /// Hashes the Inspector's state names once, in Awake, so each enter and exit compares against
    /// shortNameHash without hashing strings.
    /// </summary>
    [System.Serializable]
    class StateEvent
    {
        [SerializeField] private List<string> statesName = new List<string>();
        private List<int> statesNameHash = new List<int>();

        public UnityIntEvent OnStateEnter;
        public UnityIntEvent OnStateExit;

        public void Initialize()
        {
            for (int i = 0; i < statesName.Count; i++)
            {
                statesNameHash.Add(Animator.StringToHash(statesName[i]));
            }
        }

        public bool ContainsState(int nameHash)
        {
            for (int i = 0; i < statesNameHash.Count; i++)
            {
                if (statesNameHash[i] == nameHash) return true;
            }

            return false;
        }
    }
}

/*
 * Placed on an animator state, it finds the TimelineAnimatorPlayer on the animator's object,
 * starts its timeline on entry, feeds it elapsed seconds on each update and forces its end check
 * on exit.
 */
using UnityEngine.Playables;
using UnityEngine;
using NaughtyAttributes;

public class TimelinePlayerStateBehaviour : StateMachineBehaviour
{
    [SerializeField] private EUpdateMode updateMode;
    [SerializeField] private PlayableAsset timeline;
    /// <summary>
    /// Handed to the player, which plays the state at this normalized time when giving control back
    /// in Timeline mode.
    /// </summary>
    [SerializeField] private float exitNormalizedTime = 0.999f;
    [SerializeField] private int loops;

    private TimelineAnimatorPlayer timelinePlayer;

    private Animator animator;
    private float previousSpeed;
    public float lastNormalizedTime;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        if (this.animator == null) this.animator = animator;

        if (timelinePlayer == null)
        {
            timelinePlayer = animator.GetComponent<TimelineAnimatorPlayer>();
        }

        timelinePlayer.OnAnimStateEnter(timeline, animator, stateInfo, layerIndex, exitNormalizedTime, loops, updateMode);
        // StateSpeed is saved here and restored on exit; it is set to 1/duration, e.g. 0.25 for a
        // 4 s timeline.
        previousSpeed = animator.GetFloat("StateSpeed");
        animator.SetFloat("StateSpeed", 1 / (float)timeline.duration);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        lastNormalizedTime = stateInfo.normalizedTime;
        // Normalized time keeps its whole part across passes: 1.25 with a 4 s timeline gives 5 s,
        // which the player maps to 1 s into the second pass.
        var timeInSeconds = lastNormalizedTime * timeline.duration;
        timelinePlayer.UpdateTimeline(timeInSeconds);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
    {
        // Passing the end of the current pass forces the end check, so exit events fire even if the
        // state is left early in Animator mode. The whole part of the normalized time counts the
        // passes already played.
        timelinePlayer.UpdateTimeline((Mathf.Floor(lastNormalizedTime) + 1) * timeline.duration);
        animator.SetFloat("StateSpeed", previousSpeed);
    }


    public enum EUpdateMode
    {
        Timeline,
        Animator,
    }

}

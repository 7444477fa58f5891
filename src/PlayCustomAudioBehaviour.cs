/*
 * Ties a pooled sound to the life of its animator state. The sound starts on enter and can fade
 * in. On each update its volume follows the layer weight. On exit it is stopped after a delay,
 * with a fade-out when a duration is set.
 */
using QuavoVia.Pool;
using UnityEngine;

public class PlayCustomAudioBehaviour : StateMachineBehaviour
{
    [SerializeField] bool layerWeightAffectsVolume = true;
    [SerializeField] private CustomAudioClip clip;
    [SerializeField] private EAudioType type;

    [SerializeField] private float stopDelay;
    [SerializeField] private float startFadeinDuration;
    [SerializeField] private float stopFadeoutDuration;

    private AudioPoolObject clipPoolObject;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        clipPoolObject = Singleton<SoundManager>.Instance.PlayTimeline(clip, type);
        // When the pooled source reports it has ended, the reference is cleared, so later updates
        // and the exit call leave it alone.
        clipPoolObject.OnEnded += ClipPoolObject_OnEnded;

        if (startFadeinDuration > 0)
            clipPoolObject.FadeTo(1f, startFadeinDuration, true);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (layerWeightAffectsVolume)
        {
            if (clipPoolObject != null)
            {
                float layerWeight = animator.GetLayerWeight(layerIndex);
                // For example, a layer weight of 0.5 halves the sound's volume, so blending a
                // layer out also fades its sound.
                clipPoolObject.VolumeMultiplier = layerWeight;
            }
        }
    }

    private void ClipPoolObject_OnEnded(AudioPoolObject obj)
    {
        clipPoolObject = null;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (clipPoolObject != null)
        {
            SoundManager.StopSourceDelayed(clipPoolObject, stopDelay, stopFadeoutDuration > 0, stopFadeoutDuration);
        }
    }
}

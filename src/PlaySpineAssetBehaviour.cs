/*
 * On entering its animator state, plays the referenced Spine animation on the configured layer,
 * with or without looping, through the animator's SpineControllerBase.
 */
using Spine.Unity;
using UnityEngine;

public class PlaySpineAssetBehaviour : StateMachineBehaviour
{
    [SerializeField] private AnimationReferenceAsset animAsset;
    [SerializeField] private int layerID;
    [SerializeField] private bool loop;

    private SpineControllerBase spineController;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The controller is looked up once, on first entry, and then reused.
        if (spineController == null)
        {
            spineController = animator.gameObject.GetComponent<SpineControllerBase>();
        }

        spineController.PlayAnimation(layerID, animAsset, loop);
    }
}

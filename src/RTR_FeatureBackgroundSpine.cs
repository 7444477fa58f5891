/*
 * Keeps a looping background animation idle except during the Lucky Lease bonus. Start subscribes
 * to the game controller's bonus transition events, starts the loop and immediately calls
 * PauseAt(-1). A Lucky Lease transition in calls Unpause and its transition out calls PauseAt(-1)
 * again; other bonus types are ignored.
 */
using Games.RTR2._Scripts;
using UnityEngine;

public class RTR_FeatureBackgroundSpine : SpineControllerBase
{
    [SerializeField]
    private string              loopAnimationName;
    private RTR_GameController  gameController;

    private void Start()
    {
        gameController = Singleton<AbstractGameController>.InstanceAs<RTR_GameController>();
        gameController.OnBonusTransitionOutStartEvent += OnTransitionOutStart;
        gameController.OnBonusTransitionInStart += OnTransitionInStart;
        PlayAnimationLooping(loopAnimationName);
        PauseAt(-1);
    }

    private void OnDestroy()
    {
        gameController.OnBonusTransitionOutStartEvent -= OnTransitionOutStart;
        gameController.OnBonusTransitionInStart -= OnTransitionInStart;
    }

    private void OnTransitionInStart(BonusBase bonus)
    {
        if (bonus is RTR_LuckyLeaseController)
        {
            Unpause();
        }
    }

    private void OnTransitionOutStart(BonusBase bonus)
    {
        if (bonus is RTR_LuckyLeaseController)
        {
            PauseAt(-1);
        }
    }
}

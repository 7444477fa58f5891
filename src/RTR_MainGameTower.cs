/*
 * Plays the tower's Spine animations. Idle is played on Start and when the Diamonds Forever
 * controller ends its transition in, and the oil splash is played when the collector raises
 * EvtOnOilFilled. Both calls pass false, and both subscriptions are removed in OnDestroy.
 */
using Games.RTR2._Scripts;
using Games.RTR2._Scripts.Grid.Collect;
using UnityEngine;

public class RTR_MainGameTower : SpineControllerBase
{
    [SerializeField]
    private RTR_CollectorVisualController   collectorController;
    [SerializeField]
    private MG_DiamondsForeverController    strikeItRichController;
    private readonly string                 towerAnimationIdle = "tower_idle";
    private readonly string                 towerAnimationWin  = "tower_Splash_Oil";

    private void Start()
    {
        collectorController.EvtOnOilFilled += CollectorController_OnAllCollectsFinished;
        strikeItRichController.OnTransitionInEndEvent += StrikeItRichController_OnTransitionInEndEvent;
        PlayAnimation(towerAnimationIdle, false);
    }

    private void OnDestroy()
    {
        collectorController.EvtOnOilFilled -= CollectorController_OnAllCollectsFinished;
        strikeItRichController.OnTransitionInEndEvent -= StrikeItRichController_OnTransitionInEndEvent;
    }

    private void StrikeItRichController_OnTransitionInEndEvent()
    {
        PlayAnimation(towerAnimationIdle, false);
    }

    /// <summary>
    /// Subscribed to EvtOnOilFilled in Start, despite the handler's name.
    /// </summary>
    private void CollectorController_OnAllCollectsFinished()
    {
        PlayAnimation(towerAnimationWin, false);
    }
}

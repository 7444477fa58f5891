/*
 * Plays the logo's intro, idle, idle-breaker and fade-out animations. Start makes the skeleton
 * transparent, sets idle, and runs a coroutine. That coroutine waits half a second, starts the
 * intro, makes the skeleton visible a frame later, waits for the intro to complete and then starts
 * the idle-breaker loop. Filling the oil stops the loop and plays the fade-out. The start of a
 * Diamonds Forever bonus transition out sets idle again and restarts the loop. The loop plays the
 * breaker every 60 seconds and then returns to looping idle.
 */
using System.Collections;
using _Core._Scripts.Utility;
using com.telbeno.common.log;
using Games.RTR2._Scripts;
using Games.RTR2._Scripts.Grid.Collect;
using UnityEngine;

public class RTR_LogoSpineAnimationController : RTR_BaseSpineUI
{
    protected static readonly ILog logger = LoggerFactory.getLogger(typeof(RTR_LogoSpineAnimationController));
    [SerializeField]
    private Spine.Unity.AnimationReferenceAsset intro;
    [SerializeField]
    private Spine.Unity.AnimationReferenceAsset idle;
    [SerializeField]
    private Spine.Unity.AnimationReferenceAsset idleBreaker;
    [SerializeField]
    private Spine.Unity.AnimationReferenceAsset fadeOut;
    [SerializeField]
    private RTR_CollectorVisualController       visualCollector;
    private RTR_GameController                  gameController;
    private Coroutine                           idleBreakerCoroutine;

    private void Start()
    {
        gameController                            = Singleton<AbstractGameController>.InstanceAs<RTR_GameController>();
        gameController.OnBonusTransitionOutStartEvent+= OnBonusTransitionOutStartEvent
            ;
        visualCollector.EvtOnOilFilled            += OnOilFilled;
        // Zero alpha keeps the idle pose set next from showing before the intro begins.
        skeleton.color                            = new Color(1, 1, 1,0);
        PlayAnimation(0, idle, false);
        
        StartCoroutine(PlayIntroAndIdleAnimationSequence());
        
    }
    
    IEnumerator PlayIntroAndIdleAnimationSequence()
    {
        yield return WaitForSecondsCustom.Get(0.5f);
        PlayAnimation(0, intro, false);
        // Waiting to the end of the frame lets the intro pose be applied before the skeleton is
        // made visible.
        yield return YieldInstructionUtility.WaitForEndOfFrame;
        skeleton.color = Color.white;
        // wairForAnimation was rebuilt by the PlayAnimation call above, so this waits for the
        // intro on track 0.
        yield return wairForAnimation;
        StartIdleBreakerCoroutine();
    }
    
    private void StartIdleBreakerCoroutine()
    {
        // Stopping first means repeated calls never leave two breaker loops running.
        StopIdleBreakerCoroutine();
        idleBreakerCoroutine = StartCoroutine(IdleBreakerCoroutine());
    }
    
    private void StopIdleBreakerCoroutine()
    {
        logger.PLAYER_DEBUG(GameLogCategory.SLOT_MACHINE, "Trying to stop idlebreaker coroutine");
        if (idleBreakerCoroutine == null)
        {
           return;
        }
        StopCoroutine(idleBreakerCoroutine);
        idleBreakerCoroutine = null;
    }

    private void OnOilFilled()
    {
        StopIdleBreakerCoroutine();
        PlayAnimation(0, fadeOut, false);
    }
    
    private void OnBonusTransitionOutStartEvent(BonusBase bonus)
    {
        if (bonus is MG_DiamondsForeverController)
        {
            logger.PLAYER_DEBUG(GameLogCategory.SLOT_MACHINE, "Trying to start idlebreaker coroutine");
            // Idle is set without looping here, while the breaker loop later switches to looping
            // idle.
            PlayAnimation(0, idle, false);
            StartIdleBreakerCoroutine();
        }
    }

    IEnumerator IdleBreakerCoroutine()
    {
        while (true)
        {
            // The 60 seconds count from the end of the previous breaker, not from a fixed
            // schedule.
            yield return WaitForSecondsCustom.Get(60);
            PlayAnimation(0, idleBreaker, false);
            yield return wairForAnimation;
            PlayAnimation(0, idle, true);
        }
    }
}

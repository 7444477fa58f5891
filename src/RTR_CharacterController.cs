/*
 * Drives a character Animator from game events by setting triggers. Start subscribes to collector,
 * grid, anticipation, reveal and winline events. It also subscribes to growing-win events when
 * that reference is set, and to Lucky Lease events when inLuckyLease is on; each handler sets a
 * single trigger. Update counts down an idle-breaker timer. When it expires, the timer either
 * alternates between two breaker triggers or, in Lucky Lease, plays a Lucky Lease breaker unless
 * the celebration state is active. The trigger names are fixed strings that must match the
 * Animator's parameters.
 */
using Games.RTR2._Scripts;
using Games.RTR2._Scripts.Grid;
using Games.RTR2._Scripts.Grid.Collect;
using UnityEngine;

public class RTR_CharacterController : MonoBehaviour
{
    [SerializeField]
    private Animator anim;

    [Header("References")]
    [SerializeField]
    private RTR_CollectorVisualController collectorVisualController;

    [SerializeField]
    private RTR_Grid grid;

    [SerializeField]
    private RTR_Anticipation anticipation;

    [SerializeField]
    private RTR_Reveal reveal;

    [SerializeField]
    private RTR_WinLine winline;

    [SerializeField]
    private RTR_LuckyLeaseController luckyLease;

    [SerializeField]
    private AbstractGrowingWin growingWin;

    /// <summary>
    /// Only set from the inspector in this class. It decides both whether Lucky Lease events are
    /// subscribed in Start and which breaker HandleBreaker plays.
    /// </summary>
    [SerializeField] private bool inLuckyLease;

    [Header("Settings")]
    private string Idle               = "Idle";
    private string IdleBreaker01      = "IdleBreaker01";
    private string IdleBreaker02      = "IdleBreaker02";

    [SerializeField]
    private float idleBreakerInterval = 30f;

    /// <summary>
    /// Starts at 30 whatever idleBreakerInterval is, so the first breaker comes after 30 seconds;
    /// later breakers use the interval.
    /// </summary>
    private float idleBreakerTimer    = 30f;
    private bool  useBreaker1         = true;

    private string BonusCollector     = "BonusCollector";

    private string BonusMatch         = "BonusMatch";
    [SerializeField]
    private float bonusMatchDuration  = 6;

    private string AntecipationStart  = "AntecipationStart";
    private string AntecipationEnd    = "AntecipationEnd";
    private string ExpectationStart   = "ExpectationStart";
    private string ExpectationEnd     = "ExpectationEnd";
    private string Win1               = "Win1";
    private string Win2               = "Win2";

    private string LuckyLease             = "LuckyLease";
    private string LuckyLeaseIdleBreaker  = "LuckyLeaseIdleBreaker";
    private string LuckyLeaseCelebration  = "LuckyLeaseCelebration";

    private void Start()
    {
        collectorVisualController.OnCollectTriggerStarted += CollectorVisualController_OnStartSlotCollectEvent;
        grid.EvtStateChanged                              += Grid_OnStateChanged;
        anticipation.EvtAnticipationFinished              += EndAnticipation;
        reveal.OnShowExpectation                          += Reveal_OnShowExpectation;
        reveal.OnHideExpectation                          += Reveal_OnHideExpectation;
        winline.OnShowWinlinesEvent                       += WinlineOnOnShowWinlinesEvent;
        
        // growingWin is optional. luckyLease is only touched when inLuckyLease is set, so it can
        // stay unassigned otherwise.
        if(growingWin != null)
        {
            growingWin.OnBigWinEnd   += GrowingWin_OnBigWinEnd;
            growingWin.OnBigWinStart += GrowingWin_OnBigWinStart;
        }

        if (inLuckyLease)
        {
            luckyLease.OnBonusStartedEvent      += OnStartLuckyLease;
            luckyLease.OnRevealedPlayFinished   += PlayLuckyLeaseCelebration;
        }
    }

    /// <summary>
    /// The start and end of a big win reuse the anticipation triggers.
    /// </summary>
    private void GrowingWin_OnBigWinStart()
    {
        anim.SetTrigger(AntecipationStart);
    }

    private void GrowingWin_OnBigWinEnd()
    {
        anim.SetTrigger(AntecipationEnd);
    }

    private void Reveal_OnShowExpectation()
    {
        anim.SetTrigger(ExpectationStart);
    }
    
    private void Reveal_OnHideExpectation()
    {
        anim.SetTrigger(ExpectationEnd);
    }

    private void Grid_OnStateChanged(Grid.OldModularGrid.GridState current, Grid.OldModularGrid.GridState last)
    {
        if (current == Grid.OldModularGrid.GridState.None)
        {
            ReturnToIdle();
        }

        else if (current == Grid.OldModularGrid.GridState.Anticipation && last != Grid.OldModularGrid.GridState.Anticipation)
        {

            anim.SetTrigger(AntecipationStart);
        }
    }

    private void ReturnToIdle()
    {
        anim.SetTrigger(Idle);
    }

    private void EndAnticipation()
    {
        anim.SetTrigger(AntecipationEnd);
    }

    private void WinlineOnOnShowWinlinesEvent(System.Collections.Generic.List<Grid.OldModularGrid.WinLineConfig> winlines)
    {
        for(int i = 0; i < winlines.Count; i++)
        {
            // Only the first slot of each win line is checked. The first line whose first slot
            // holds TIER_CHEST fires BonusMatch once and schedules Idle bonusMatchDuration seconds
            // later. For example, with lines starting at slots 3 and 7 where only slot 7 is a
            // chest, there is one BonusMatch and Idle follows after 6 seconds by default.
            int slot = winlines[i].slotIndexes[0];
            if(grid.Slots[slot].Symbol == SymbolType.TIER_CHEST)
            {
                anim.SetTrigger(BonusMatch);
                Invoke(nameof(ReturnToIdle), bonusMatchDuration);
                break;
            }
        }
    }

    private void CollectorVisualController_OnStartSlotCollectEvent()
    {
        anim.SetTrigger(BonusCollector);
    }

    private void Update()
    {
        HandleBreaker();
    }

    private void HandleBreaker()
    {
        // The countdown runs every frame whatever else is animating. It is re-armed to
        // idleBreakerInterval after each expiry, even when the Lucky Lease breaker was skipped;
        // with an interval of 30, breakers fire at 30, 60 and 90 seconds.
        idleBreakerTimer -= Time.deltaTime;    
        if(idleBreakerTimer <= 0)
        {
            if (inLuckyLease)
            {
                PlayLuckyLeaseIdleBreak();
            }
            else
            {
                if (useBreaker1)
                    anim.SetTrigger(IdleBreaker01);
                else
                    anim.SetTrigger(IdleBreaker02);

                // The toggle only flips outside Lucky Lease, so the 01/02 alternation resumes
                // where it left off.
                useBreaker1 = !useBreaker1;
            }
            
            idleBreakerTimer = idleBreakerInterval;
        }
    }


    private void OnStartLuckyLease()
    {
        anim.SetTrigger(LuckyLease);
    }

    /// <summary>
    /// Only the base layer's current state is checked, and a skipped breaker waits for the next
    /// full interval.
    /// </summary>
    private void PlayLuckyLeaseIdleBreak()
    { 
        // animation needs to finish. cant be interrupted to play breaker.
        if (!anim.GetCurrentAnimatorStateInfo(0).IsName(LuckyLeaseCelebration))
        { 
            anim.SetTrigger(LuckyLeaseIdleBreaker);
        }
    }
    
    private void PlayLuckyLeaseCelebration()
    {
        anim.SetTrigger(LuckyLeaseCelebration);
    }
    
}

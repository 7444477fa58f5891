/*
 * Runs a debug autoplay session and tallies statistics about it: while Active, every game-idle
 * event adds the finished play's wager, prize and expectation data to an AutoplayAnalytics record,
 * and the derived ratios are written into the analyticsOutputs texts. Start, stop, resume and end
 * all go through the Active setter, so the title color, OnActiveChanged listeners and hardware
 * context evaluation stay in step. WasOnLastTicket lets other code mark that autoplay reached the
 * last ticket, and Update then stops the session on its next run. ExecuteAutoplayCallback defers
 * an action to end of frame and drops it if the lobby button context is active, and Ctrl+A toggles
 * the panel.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System;
using _Core._Scripts.Utility;
using com.telbeno.common.log;

/// <summary>
/// Holds information relevant to the running autoplay session (still a prototype, nothing is official)
/// </summary>
public class AutoplayTerminal : Singleton<AutoplayTerminal>
{
    /// <summary>
    /// Serializable so the analytics field shows these counters in the Unity inspector.
    /// </summary>
    [Serializable]
    class AutoplayAnalytics
    {
        //AUTOPLAY ANALYTICS 

        //play count
        public int playsRan;
        //separate play count with rewards, toggle
        public int rewardedPlays;

        //smallest reward amount possible
        public int minPrize;
        //higher reward amount possible
        public int maxPrize;
        //average prize per rewarded play
        public int avgPrize;

        //ratio of plays that got a reward
        public float avgRewardedPlays;
        //ratio of base rtp that has been given to the player 
        public float avgReturnToPlayer;

        /// <summary>
        /// Sum of CurrentWager over every counted play and sum of positive totalPrize values; their
        /// ratio is avgReturnToPlayer.
        /// </summary>
        public int totalCashSpent;
        public int totalPrizeWon;

        /// <summary>
        /// Counts of plays with at least one bonus-symbol or non-bonus expectation, each divided by
        /// playsRan to give the matching frequency.
        /// </summary>
        public int bonusExpectationCount;
        public float bonusExpectationFreq;

        public int symbolExpectationCount;
        public float symbolExpectationFreq;
    }

    private static readonly ILog logger = LoggerFactory.getLogger(typeof(AutoplayTerminal));

    [SerializeField] CanvasGroup group;
    [SerializeField] GameObject startSessionButton;
    [SerializeField] GameObject endSessionButton;
    [SerializeField] GameObject resumeSessionButton;
    [SerializeField] GameObject stopSessionButton;
    [SerializeField] Text[] analyticsOutputs;

    [Header("Active Feedback")]
    [SerializeField] Text titleText;
    [SerializeField] Color defaultColor;
    [SerializeField] Color activeColor;

    [Header("Runtime")]
    [SerializeField] bool active;

    [SerializeField] float restTimer;

    [SerializeField] AutoplayAnalytics analytics;

    AbstractGameController gameController;

    int? ticketId;

    /// <summary>
    /// Should hold context when on autoplay and reached last ticket
    /// </summary>
    public bool WasOnLastTicket
    {
        get => wasOnLastTicket;
        // True is stored only while a session is active, while false is always stored, so a true
        // set during an inactive session is dropped.
        set
        {
            if (value && active)
            {
                logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, "Reached last ticket while on autoplay");
                wasOnLastTicket = value;
            }
            else if(!value)
            {
                wasOnLastTicket = value; 
            }
        }
    }

    /// <summary>
    /// Invoked when the autoplay is activated
    /// </summary>
    public event Action<bool> OnActiveChanged;

    bool wasOnLastTicket;
    public int? TicketId { set => ticketId = value; }
    public bool Active
    {
        get => active;
        set
        {
            // Every set, including setting the same value again, recolors the title, notifies
            // listeners and asks the hardware controls to re-evaluate contexts.
            titleText.color = value ? activeColor : defaultColor;
            active = value;

            if(!active)
            {
                if (wasOnLastTicket)
                {
                    wasOnLastTicket = false;
                }
            }

            OnActiveChanged?.Invoke(value);
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Updated autoplay. Sending evaluate context callback");
            GameTerminal.Instance.hardwareControl.EvaluateContexts();
        }
    }


    private void Start()
    {
        analytics = new AutoplayAnalytics();
        UpdateAnalyticsOutputs();
        gameController = Singleton<AbstractGameController>.Instance;
        // Counting happens on each game-idle event; the handler is removed in OnDestroy.
        gameController.OnGameIdleEvent += UpdateAnalytics;
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.A))
            {
                Toggle();
            }
        }

        // Because WasOnLastTicket only becomes true while active, this check ends the session on
        // the first Update after the flag is raised.
        if (wasOnLastTicket && Active)
        {
            // first rotation after a full autoplay cicle ended, stoping that session
            logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, "Reached first ticket after a full autoplay cicle. Stoping this session");
            wasOnLastTicket = false;
            StopSession();
        }
    }

    /// <summary>
    /// Runs on each game-idle event and does nothing outside a session. Example: play 1 wagers 100
    /// and wins 0, giving playsRan 1 and spent 100, and the early return skips the prize stats;
    /// play 2 wagers 100 and wins 250, so min and max become 250, RTP is 250/200 = 1.25, avgPrize
    /// is 250 and avgRewardedPlays is 0.5.
    /// </summary>
    private void UpdateAnalytics()
    {
        if (!Active)
        {
            return;
        }

        logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, $"Added to analytics");

        AbstractGridData data = gameController.currentData;

        analytics.playsRan++;

        analytics.totalCashSpent += gameController.CurrentWager;

        if (data.totalPrize > 0)
        {
            analytics.rewardedPlays++;
            analytics.totalPrizeWon += data.totalPrize;
        }

        // A play adds at most one to each counter. bonusExpectations counts bonus-symbol
        // expectations, and symbolExpectations counts the non-bonus ones.
        if (data.expectationsData != null)
        {
            int bonusExpectations = 0;
            int symbolExpectations = 0;

            for (int i = 0; i < data.expectationsData.Length; i++)
            {
                if (PulltabsUtility.IsBonusSymbol(data.expectationsData[i].symbol))
                {
                    bonusExpectations++;
                }
                else
                {
                    symbolExpectations++;
                }
            }

            if (bonusExpectations > 0)
            {
                analytics.bonusExpectationCount++;
            }

            if (symbolExpectations > 0)
            {
                analytics.symbolExpectationCount++;
            }
        }

        // playsRan was incremented above, so the divisor is at least 1.
        analytics.symbolExpectationFreq = analytics.symbolExpectationCount / (float)analytics.playsRan;
        analytics.bonusExpectationFreq = analytics.bonusExpectationCount / (float)analytics.playsRan;

        //its just an empty ticket with no prize amount, so no need to be considered in minPrize calc and avgPrize calc
        if (analytics.rewardedPlays == 0)
        {
            UpdateAnalyticsOutputs();
            return;
        }

        //only players who won more than 0 should be considered, not even bananas!
        if (data.totalPrize > 0)
        {
            // A minPrize of 0 means no prize has been recorded yet, so the first positive prize
            // always sets it.
            if (data.totalPrize < analytics.minPrize || analytics.minPrize == 0)
            {
                analytics.minPrize = data.totalPrize;
            }
        }

        if (data.totalPrize > analytics.maxPrize)
        {
            analytics.maxPrize = data.totalPrize;
        }

        analytics.avgReturnToPlayer = analytics.totalPrizeWon / (float)analytics.totalCashSpent;
        // The cast to int drops fractions: 250 won over 3 rewarded plays gives 83.
        analytics.avgPrize = (int)(analytics.totalPrizeWon / (float)analytics.rewardedPlays);
        analytics.avgRewardedPlays = analytics.rewardedPlays / (float)analytics.playsRan;

        UpdateAnalyticsOutputs();
    }

    void UpdateAnalyticsOutputs()
    {
        // The order must match analyticsOutputs, which needs at least ten Text entries or the loop
        // below throws.
        string[] values = {
            $"Total plays: {analytics.playsRan}",
            $"Rewarded plays: {analytics.rewardedPlays}",
            $"Avg rewarded: {FormatPercentage(analytics.avgRewardedPlays)}",
            $"Avg RTP: {FormatPercentage(analytics.avgReturnToPlayer)}",
            $"Min prize: {PulltabsUtility.FormatCash(analytics.minPrize, false)}",
            $"Max prize: {PulltabsUtility.FormatCash(analytics.maxPrize, false)}",
            $"Cash Spent: {PulltabsUtility.FormatCash(analytics.totalCashSpent, false)}",
            $"Prize Won: {PulltabsUtility.FormatCash(analytics.totalPrizeWon, false)}",
            $"Bonus Ex: {analytics.bonusExpectationCount} ({FormatPercentage(analytics.bonusExpectationFreq)})",
            $"Symbol Ex: {analytics.symbolExpectationCount} ({FormatPercentage(analytics.symbolExpectationFreq)})",
        };

        for (int i = 0; i < values.Length; i++)
        {
            analyticsOutputs[i].text = values[i];
        }
    }

    string FormatPercentage(float value)
    {
        // Scales a ratio to a percentage with one decimal and a leading percent sign, and turns a
        // comma separator into a dot: 0.1234 gives "%12.3".
        return string.Format("%{0:#0.0}", value * 100).Replace(",", ".");
    }

    /// <summary>
    /// Guards ExecuteAutoplayCallback: while a callback is pending, further calls are dropped
    /// rather than queued.
    /// </summary>
    bool executingAutoplayCallback = false;
    public void ExecuteAutoplayCallback(Action callback)
    {
        if (executingAutoplayCallback)
        {
            return;
        }

        executingAutoplayCallback = true;
        StartCoroutine(executeAutoplayCallback_r());
        IEnumerator executeAutoplayCallback_r()
        {
            // The lobby check comes after the end-of-frame wait; if the LOBBY_BUTTON context is
            // present, the callback is skipped and the guard released.
            yield return YieldInstructionUtility.WaitForEndOfFrame;

            if (GameTerminal.Instance.hardwareControl.containsAny(com.telbeno.cabinet.context.ControlContext.LOBBY_BUTTON))
            {
                logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Is going to lobby, cancel autoplay callback");
                executingAutoplayCallback = false;

                yield break;
            }
            
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Executing autoplay callback");            
            
            callback?.Invoke();
            executingAutoplayCallback = false;
        }
    }    

    public void Toggle()
    {
        // Input blocking is the single flag and alpha follows it, so the panel is either visible
        // and clickable or hidden and click-through.
        group.blocksRaycasts = !group.blocksRaycasts;
        group.alpha = group.blocksRaycasts ? 1 : 0;
    }

    [ContextMenu("Start Session")]
    public void StartSession()
    {
        logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, "Autoplay session started");
        Active = true;

        // Unlike ResumeSession, starting resets all counters and redraws the outputs.
        analytics = new AutoplayAnalytics();
        UpdateAnalyticsOutputs();
    }

    public void StopSession()
    {
        logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, "Autoplay session stopped");
        Active = false;
    }

    public void ResumeSession()
    {
        logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, "Autoplay session resumed");
        Active = true;
    }

    [ContextMenu("End Session")]
    public void EndSession()
    {
        logger.PLAYER_DEBUG(GameLogCategory.AUTOPLAY, "Autoplay Session ended");
        // Same effect as StopSession apart from the log text; neither one clears the analytics.
        Active = false;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Resets and redraws the outputs, then detaches from the game controller if Start found
        // one.
        analytics = new AutoplayAnalytics();
        UpdateAnalyticsOutputs();

        if (gameController != null)
        {
            gameController.OnGameIdleEvent -= UpdateAnalytics;
        }
    }
}

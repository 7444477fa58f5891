/*
 * Drives a big-win celebration that counts a prize up from zero and escalates through the Big,
 * Super and Mega win tiers as the shown amount crosses wager multiples. CallCelebrateRoutine
 * resets state, enters the autoplay control context and schedules StartGrowingWin after
 * startDelay. Entering BigWin plays its intro timeline, and the end of that intro starts the
 * count-up. Update pumps the private TimedEvents queue and the count-up each frame, and each tier
 * change plays that tier's intro and then its loop. When the count-up ends or is skipped, the
 * final tier's outro plays after endDelay and EndGrowingWin restores music and autoplay and calls
 * the stored end action.
 */
using System;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.UI;
using GameEventType = com.telbeno.cabinet.events.GameEventType;

namespace _Core._Scripts.Entities
{   
    public class GrowingWinBaseStateController : AbstractGrowingWin
    {   
        /// <summary>
        /// Multipliers of the current wager for the BigWin, SuperWin and MegaWin thresholds, in
        /// that order. They must be ascending and at least three long, because GetThreshold indexes
        /// 0 to 2 and GetBigWinLevel stops at the first one not reached.
        /// </summary>
        [SerializeField] protected List<int> betMultiplierTiers = new List<int> { 20, 60, 100 }; 
        
        /// <summary>
        /// Bounds for the count-up time; GetRollUpDuration scales between them.
        /// </summary>
        [SerializeField] protected float rollUpMinDuration = 1f;
        [SerializeField] protected float rollUpMaxDuration = 5f;
        [Header("Timelines")]
        [SerializeField] protected PlayableDirector introBigWinDirector;
        [SerializeField] protected PlayableDirector loopBigWinDirector;
        [SerializeField] protected PlayableDirector outroBigWinDirector;
        [SerializeField] protected PlayableDirector introSuperWinDirector;
        [SerializeField] protected PlayableDirector loopSuperWinDirector;
        [SerializeField] protected PlayableDirector outroSuperWinDirector;
        [SerializeField] protected PlayableDirector introMegaWinDirector;
        [SerializeField] protected PlayableDirector loopMegaWinDirector;
        [SerializeField] protected PlayableDirector outroMegaWinDirector;
        
        [Header("prize")]
        [SerializeField] protected TMP_Text prizeText;
        
        [FormerlySerializedAs("skipImageButton")] [SerializeField] protected GenericButton skipButton;

        /// <summary>
        /// Seconds between the count-up finishing and the final tier's outro starting.
        /// </summary>
        [SerializeField] protected float endDelay;
        [SerializeField] protected Image mainAnimationImage;

        protected bool isPlaying;
        
        protected int targetPrize;
        protected int currentPrize;
        protected bool skipGrowingWin;
        
        protected GrowingWinStateKind currentState;
        /// <summary>
        /// A value of -1 means no count-up is running. ProcessRollup does nothing until the end of
        /// the BigWin intro sets this to Time.time.
        /// </summary>
        protected float rollUpStartedTime = -1f;
        /// <summary>
        /// Stays -1 until StartGrowingWin computes it. It is only read once rollUpStartedTime is
        /// set, which happens later.
        /// </summary>
        protected float rollUpDuration = -1f;
        /// <summary>
        /// Per-controller queue for the delayed start and end steps; Update drives it.
        /// </summary>
        protected TimedEvents timedEvents = new TimedEvents();
        protected readonly int winLevelAnimatorString = Animator.StringToHash("WinLevel");

        public GrowingWinStateKind CurrentState
        {
            get => currentState;
            // Setting the same state does nothing, so the per-frame GrowingWinStateCheck only
            // restarts timelines when the tier actually changes. Listeners hear about the change
            // before the new intro starts.
            protected set
            {
                if (currentState == value)
                    return;
                
                currentState = value;
                EvtStateChanged?.Invoke(currentState);
                PlayTimelineInitialSequenceForState();
            }
        }

        public event Action<GrowingWinStateKind> EvtStateChanged;
        public event Action EvtRollUpStarted;
        public event Action EvtRollUpFinished;
        
        /// <summary>
        /// Returns the index of the highest tier whose threshold (wager times multiplier) the prize
        /// reaches, or -1 below the first tier. Example with wager 5 and tiers 20, 60, 100: the
        /// thresholds are 100, 300 and 500, so a prize of 350 gives 1 and a prize of 99 gives -1.
        /// </summary>
        protected override int GetBigWinLevel(int prizeParam)
        {
            int wager = Singleton<AbstractGameController>.Instance.CurrentWager;
            
            int lastWorkingIndex = -1;

            for (int i = 0; i < betMultiplierTiers.Count; i++)
            {
                if (prizeParam < wager * betMultiplierTiers[i])
                    break;

                lastWorkingIndex = i;
            }

            return lastWorkingIndex;
        }

        /// <summary>
        /// </summary>
        /// <param name="prize"></param>
        /// <param name="onEnd"></param>
        /// <param name="index">it is used for win level animations and it transorms to specific win level, it would be changed with a new logic</param>
        protected override void CallCelebrateRoutine(int prize, Action onEnd, int index)
        {
            if (mainAnimationImage)
            {
                mainAnimationImage.gameObject.SetActive(true);
            }
            
            Active = true;
            // ResetState writes currentState directly, without the setter, so the later switch to
            // BigWin counts as a change and plays the intro.
            ResetState();
            targetPrize = prize;

            GameTerminal.Instance.hardwareControl.contextEnter(ControlContext.AUTOPLAY, null); //the reason for disabling autoplay is growing win fade does not work with free spin and autoplay
            storedOnEndAction = onEnd;
            
            Cabinet.gameFSM.DispatchEventInStates(GameEventType.Game_GrowingWin, null);

            // start rolling up after intro
            introBigWinDirector.stopped += StartRollUp;
            
            // StartGrowingWin runs after startDelay, and the BigWin intro it triggers is what
            // later fires StartRollUp.
            timedEvents.AddTimedEvent("StartEvent", startDelay, StartGrowingWin);

            // Fires once, when the BigWin intro stops; from then on ProcessRollup counts up.
            void StartRollUp(PlayableDirector director)
            {
                director.stopped -= StartRollUp;
                rollUpStartedTime = Time.time;
                EvtRollUpStarted?.Invoke();
            }
        }

        /// <summary>
        /// Stops the current music track and enters BigWin, which plays its intro. It also fixes
        /// the count-up duration from the target prize before that intro finishes.
        /// </summary>
        protected virtual void StartGrowingWin()
        {   
            isPlaying = true;
            Singleton<SoundManager>.Instance.StopTrack();
            CurrentState = GrowingWinStateKind.BigWin;
            rollUpDuration = GetRollUpDuration(targetPrize, rollUpMinDuration, rollUpMaxDuration);
            
            InvokeOnBigWinStart();
        }
        
        /// <summary>
        /// Timed start and end events are handled before the count-up in each frame.
        /// </summary>
        protected virtual void Update()
        {   
            timedEvents.ProcessEvents();
            
            ProcessRollup();
        }

        protected virtual void ProcessRollup()
        {
            if (rollUpStartedTime == -1f)
                return;

            // Example: a target of 1000 over 4 s, one second after the start, gives 0.25 and a
            // shown prize of 250, truncated by the int cast. The clamp holds the value at the
            // target once time passes the duration.
            var rollUpPercentage = Mathf.Clamp01((Time.time - rollUpStartedTime) / rollUpDuration);
            var newPrize = (int)Mathf.Lerp(0, targetPrize, rollUpPercentage); //Should be called something like "Count Up" instead of "rollUp" because it cannot roll down :(

            // The text is rewritten only when the truncated value changes.
            if (currentPrize != newPrize)
            {
                SetPrizeText(newPrize);
            }

            currentPrize = newPrize;

            // Re-evaluated every frame; the CurrentState setter filters repeats.
            GrowingWinStateCheck();
            
            // A skip request ends the count-up on the first frame it is checked, even if the skip
            // was set before the count-up began.
            if (Time.time >= rollUpStartedTime + rollUpDuration || skipGrowingWin)
            {
                FinishRollUp();
            }
        }

        protected virtual void SetPrizeText(int newPrize)
        {
            if (newPrize <= 0)
            {
                newPrize = 0;
            }
            
            prizeText.text = PulltabsUtility.FormatCash(newPrize);
        }

        protected virtual void FinishRollUp()
        {   
            // Clearing the start time first keeps ProcessRollup from running again.
            rollUpStartedTime = -1f;

            // Jumping to the target matters after a skip, and the state check then moves straight
            // to the tier the full prize belongs to.
            currentPrize = targetPrize;
            SetPrizeText(targetPrize);
            GrowingWinStateCheck();

            DisableSkipButton();
            EvtRollUpFinished?.Invoke();
            
            timedEvents.AddTimedEvent("EndEvent", endDelay, PlayTimelineFinalSequenceForState); // end delay before actual growing win listener is done
        }

        /// <summary>
        /// Scales the maximum duration by the prize's share of the paytable's highest prize, never
        /// going below the minimum. Example: with a highest prize of 10000 and a max of 5 s, a
        /// prize of 2500 gives 1.25 s. A prize of 1000 gives 0.5 s, which is raised to the 1 s
        /// minimum.
        /// </summary>
        protected virtual float GetRollUpDuration(int prizeParam, float rollUpMinDurationParam, float rollUpMaxDurationParam)
        {   
            float highestPrize = PulltabsPlayer.Instance.ActiveGameData.GetCurrentPaytable().GetHighestPrizeValue();
            
            // highestPrize is a float, so this is not integer division.
            var rollUpDuration = (prizeParam / highestPrize) * rollUpMaxDurationParam;

            return Mathf.Max(rollUpMinDurationParam, rollUpDuration);
        }

        /// <summary>
        /// The autoplay context is released and the default music restarted before the caller's end
        /// action and the OnBigWinEnd notification run. The final switch to None plays no timeline.
        /// </summary>
        protected virtual void EndGrowingWin()
        {
            Active = false;

            // Restore default background music
            var gameLayout = Singleton<AbstractGameLayout>.InstanceAs<GameLayout>();
            gameLayout.PlayDefaultSoundtrack();
            GameTerminal.Instance.hardwareControl.contextExit(ControlContext.AUTOPLAY); //the reason for re-arming autoplay is after growing win fade's ending

            storedOnEndAction?.Invoke();
            InvokeOnBigWinEnd();

            if (mainAnimationImage)
            {
                mainAnimationImage.gameObject.SetActive(false);
            }

            CurrentState = GrowingWinStateKind.None;
        }

        /// <summary>
        /// Plays the intro for the new state, then its loop once the intro stops. None and
        /// FullPrize fall to default and play nothing.
        /// </summary>
        protected virtual void PlayTimelineInitialSequenceForState()
        {
            switch (CurrentState)
            {
                default:
                    return;
                
                case GrowingWinStateKind.BigWin:
                    PlayActionOnTimelineEnd(introBigWinDirector, PlayLoopTimeline);
                    break;
                
                case GrowingWinStateKind.SuperWin:
                    PlayActionOnTimelineEnd(introSuperWinDirector, PlayLoopTimeline);
                    break;
                
                case GrowingWinStateKind.MegaWin:
                    PlayActionOnTimelineEnd(introMegaWinDirector, PlayLoopTimeline);
                    break;
            }
        }
        
        /// <summary>
        /// Uses the state that is current when the intro ends, not when it started.
        /// </summary>
        protected virtual void PlayLoopTimeline()
        {   
            switch (CurrentState)
            {
                default:
                    return;
                
                case GrowingWinStateKind.BigWin:
                    loopBigWinDirector.Play();
                    break;
                
                case GrowingWinStateKind.SuperWin:
                    loopSuperWinDirector.Play();
                    break;
                
                case GrowingWinStateKind.MegaWin:
                    loopMegaWinDirector.Play();
                    break;
            }
        }
        
        protected virtual void PlayTimelineFinalSequenceForState()
        {
            switch (CurrentState)
            {
                default:
                    return;
                
                case GrowingWinStateKind.BigWin:
                    PlayActionOnTimelineEnd(outroBigWinDirector, EndGrowingWin);
                    break;
                
                case GrowingWinStateKind.SuperWin:
                    PlayActionOnTimelineEnd(outroSuperWinDirector, EndGrowingWin);
                    break;
                
                case GrowingWinStateKind.MegaWin:
                    PlayActionOnTimelineEnd(outroMegaWinDirector, EndGrowingWin);
                    break;
            }
        }
        
        /// <summary>
        /// Loops are stopped both before playing and when the director stops, so a loop started
        /// meanwhile by an earlier intro's end does not keep running under the next step. The
        /// handler unsubscribes itself, so the action runs once per play.
        /// </summary>
        protected virtual void PlayActionOnTimelineEnd(PlayableDirector directorParam, Action scheduledAction)
        {
            StopLoopTimelines();

            directorParam.stopped += OnDirectorStopped;
            directorParam.Play();

            void OnDirectorStopped(PlayableDirector director)
            {
                StopLoopTimelines();
                director.stopped -= OnDirectorStopped;
                scheduledAction?.Invoke();
            }
        }

        /// <summary>
        /// Only directors that are currently playing are stopped.
        /// </summary>
        protected virtual void StopLoopTimelines()
        {
            if (loopBigWinDirector.state == PlayState.Playing)
            {
                loopBigWinDirector.Stop();
            }
            
            if (loopSuperWinDirector.state == PlayState.Playing)
            {
                loopSuperWinDirector.Stop();
            }
            
            if (loopMegaWinDirector.state == PlayState.Playing)
            {
                loopMegaWinDirector.Stop();
            }
        }

        /// <summary>
        /// Fields are written directly, bypassing the CurrentState setter, so no state event or
        /// timeline fires during a reset. The prize display returns to 0 and the skip button is
        /// shown again.
        /// </summary>
        protected virtual void ResetState()
        {
            currentState = GrowingWinStateKind.None;
            currentPrize = 0;
            targetPrize = 0;
            rollUpDuration = -1f;
            rollUpStartedTime = -1f;
            skipGrowingWin = false;
            isPlaying = false;

            SetPrizeText(0);
            EnableSkipButton();
        }

        protected virtual void EnableSkipButton()
        {
            if (skipButton)
            {
                skipButton.gameObject.SetActive(true);
            }
            ToogleSkipButtonContext(true);
        }

        /// <summary>
        /// Only raises a flag; ProcessRollup acts on it.
        /// </summary>
        protected override void Skip()
        {
            base.Skip();
            
            skipGrowingWin = true;
        }

        protected virtual void DisableSkipButton()
        {
            if (skipButton)
            {
                skipButton.ForcePressedRelease();
                skipButton.gameObject.SetActive(false);
            }

            ToogleSkipButtonContext(false);
        }
        
        /// <summary>
        /// Threshold in credits for a tier: the wager times that tier's multiplier. None shares
        /// BigWin's threshold, FullPrize returns the target prize and any other value returns -1.
        /// Example with wager 5: SuperWin is 300 and MegaWin is 500.
        /// </summary>
        protected virtual int GetThreshold(GrowingWinStateKind targetState)
        {
            var wager = Singleton<AbstractGameController>.Instance.CurrentWager;
            
            switch (targetState)
            {
                case GrowingWinStateKind.None:
                case GrowingWinStateKind.BigWin:
                    return betMultiplierTiers[0] * wager;
                
                case GrowingWinStateKind.SuperWin:
                    return betMultiplierTiers[1] * wager;
                
                case GrowingWinStateKind.MegaWin:
                    return betMultiplierTiers[2] * wager;
                
                case GrowingWinStateKind.FullPrize:
                    return targetPrize;

                default:
                    return -1;
            }
        }

        /// <summary>
        /// Below the SuperWin threshold the state is BigWin, even if the prize is under BigWin's
        /// own threshold. Example with wager 5: a shown 350 is SuperWin, and 500 or more is
        /// MegaWin.
        /// </summary>
        protected virtual void GrowingWinStateCheck()
        {   
            var superLimit = GetThreshold(GrowingWinStateKind.SuperWin);
            var megaLimit = GetThreshold(GrowingWinStateKind.MegaWin);
            
            if (currentPrize < superLimit)
            {
                CurrentState = GrowingWinStateKind.BigWin;
            }
            else if (currentPrize < megaLimit)
            {
                CurrentState = GrowingWinStateKind.SuperWin;
            }
            else
            {
                CurrentState = GrowingWinStateKind.MegaWin;
            }
        }

        /// <summary>
        /// Orders the tiers None, BigWin, SuperWin, MegaWin, FullPrize. FullPrize and unlisted
        /// values map back to None.
        /// </summary>
        protected virtual GrowingWinStateKind GetNextStep(GrowingWinStateKind targetState)
        {
            switch (targetState)
            {
                case GrowingWinStateKind.None:
                    return GrowingWinStateKind.BigWin;
                case GrowingWinStateKind.BigWin:
                    return GrowingWinStateKind.SuperWin;
                case GrowingWinStateKind.SuperWin:
                    return GrowingWinStateKind.MegaWin;
                case GrowingWinStateKind.MegaWin:
                    return GrowingWinStateKind.FullPrize;
                default:
                    return GrowingWinStateKind.None;
            }
        }
    }
}

/*
 * Runs the bonus round on top of BonusBase. Setup zeroes the prizes, reads the current ticket's
 * free plays and resets the grid and layout. StartBonus plays the transition in, whose title intro
 * starts MainRoutine when it completes. MainRoutine plays each free play on the grid and waits for
 * its reveal, while the reel-reveal handler fills prizeValues and the jackpot flags; it then
 * collects all prizes and runs EndBonusRoutine. Skip can cut in at any point, jumping the grid to
 * the final play and going straight to the end sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using core.models;
using Games.RTR2._Scripts;
using Games.RTR2._Scripts.Grid;
using UnityEngine;
using UnityEngine.Events;
using SlotsGame.SharedResources;

 public class RTR_LuckyLeaseController : BonusBase
    {
        private const float DelayOfPopupStayAfterTransitionOutEnds = 0.5f;
        private const float DelayBeforeFirstReveal = 2f;
        private const float DelayAfterResettingPlaysLeft = 0.3f;
        private const float DelayBetweenPlays = 2f;
        private const float DelayToCollectPrizes = 1.2f;
        private const float DelayAfterToCollectPrizes = 3f;

        [SerializeField] private RTR_LuckyLeaseGrid grid;
        [SerializeField] private RTR_LuckyLeaseLayout layout;

        public RTR_LuckyLeaseLayout Layout => layout;
        
        [SerializeField] private RTR_LuckyLeaseCollectManager collect;

        [Space] [SerializeField] private UnityEvent OnTransitionInCoverScreen;
        [SerializeField] private UnityEvent OnTransitionOutCoverScreen;
        [SerializeField] private UIRawImageVideoPlayer transitionVideo;
        [SerializeField] private RTR_PersistenceMeter coinBagPersistenceMeter;
        [SerializeField] private RTR_FeatureTitleController featureTitleAnimCntrl;
        [SerializeField] private RTR_LuckyLeaseDonkeyAnimController donkeyAnimCntrl;
        [SerializeField] private RTR_LuckyLeaseJackpotController greenPot;
        [SerializeField] private RTR_LuckyLeaseJackpotController redPot;
        [SerializeField] private RTR_LuckyLeaseJackpotController bluePot;
        [SerializeField] private ParticleSystem coinTransitionVfx;
        
        private RTR_GameController gameController;
        /// <summary>
        /// Holds one prize per grid cell at index reel + 5 × row; 20 entries fit five reels of four
        /// rows, e.g. reel 2, row 3 is index 17. Setup zeroes it, reveals and Skip fill it, and the
        /// collect manager reads it.
        /// </summary>
        private int[] prizeValues = new int[20];
        private FreeplaysData freeplaysData;
        private RTR_GridData gridData;
        /// <summary>
        /// Kept as the IEnumerator so Skip can pass the same instance to StopCoroutine.
        /// </summary>
        private IEnumerator mainRoutine;
        private Coroutine collectRoutine;
        private Coroutine waitingPopupTap;
        public List<string> specialSymbols = new List<string>();
        private QuavoVia.Pool.AudioPoolObject firelinkRevealSFX;

        private const string IdleSuffix = "_idle";
        private const string IntroSuffix = "_intro";
        private const string OutroSuffix = "_outro";
        private const string WinSuffix = "_win";

        /// <summary>
        /// Set by SetjackpotTriggers while reels reveal, then read and cleared by PlayPotWinAnims
        /// after each play, so they only describe the play just revealed.
        /// </summary>
        private bool triggeredRedBag = false;
        private bool triggeredGreenBag = false;
        private bool triggeredBlueBag = false;
        private bool rgbBagLanded = false;

        /// <summary>
        /// Index of the free play on screen; the reel-reveal handler needs it because the grid
        /// event carries only the reel index.
        /// </summary>
        private int currentIndex;

        public event Action OnSkipEvent;
        public event Action OnBonusProgressEnded;
        public event Action OnRevealedPlayFinished;
        private int currentWager;
        
        protected void Awake()
        {
            // Forwards every prize the collect manager reports to the layout's win value.
            collect.OnCollectPrize += layout.UpdateWinValue;
            layout.SkipButton.onClickEvent += Skip;
        }

        protected override void Start()
        {
            base.Start();

            gameController = Singleton<AbstractGameController>.InstanceAs<RTR_GameController>();
            // Each reel reveal fills that reel's prize values and jackpot flags for the current
            // play.
            grid.OnReelRevealed += UpdateSymbolColor;
        }

        private void UpdateSymbolColor(int currentReelIndex)
        {
            SetFirelinkSymbolValue(currentIndex, currentReelIndex);
        }

        public override void Setup()
        {
            currentWager = gameController.CurrentWager;
            // Clears prize values left from an earlier bonus, since reveals only write cells that
            // hold a linked prize.
            for (int i = 0; i < prizeValues.Length; i++)
            {
                prizeValues[i] = 0;
            }
            gridData = Singleton<AbstractGameController>.Instance.currentData as RTR_GridData;
            freeplaysData = gridData.freeplaysData;
            
            layout.MaxNumberPlays = 3;
            layout.Setup(0);
            
            grid.Reset();
            grid.SetCurrentWager(currentWager);
            grid.SetInitialSymbols();

            // With no free plays the bonus ends at once; Skip checks freeplaysData itself, so it
            // does not touch the plays array in this case.
            if (freeplaysData == null)
            {
                Skip(layout.SkipButton);
            }
        }

        private FreeplaysData RearrangeFreePlaysArray(FreeplaysData originalFreePlaysData)
        {
            FreeplaysData resultFreePlaysData = originalFreePlaysData;
            List<AbstractGridData> playsWithValue = new List<AbstractGridData>();
            List<AbstractGridData> playsWithoutValue = new List<AbstractGridData>();

            for (int i = 0; i < originalFreePlaysData.plays.Length; i++)
            {
                if (gridData.currentTicket.play.freeplays[i].play.linked_prizes != null)
                {
                    playsWithValue.Add(originalFreePlaysData.plays[i]);
                }
                else
                {
                    playsWithoutValue.Add(originalFreePlaysData.plays[i]);
                }
            }
            return resultFreePlaysData;
        }

        public override void StartBonus(int prize)
        {
            base.StartBonus(prize);

            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Received 'Start Bonus' event");
            StartCoroutine(StartTransitionInRoutine());
        }

        /// <summary>
        /// Ends the bonus from any point: it is wired to the skip button, to the title intro's skip
        /// callback and to Setup when there are no plays. The main routine is stopped before the
        /// grid is forced to its final state, so it cannot keep playing over it.
        /// </summary>
        private void Skip(GenericButton btn)
        {
            btn.Disabled = true;
            OnSkipEvent?.Invoke();
            coinBagPersistenceMeter.EmptyPersistenceMeter();

            if (mainRoutine != null)
            {
                StopCoroutine(mainRoutine);
            }

            if (freeplaysData != null)
            {
                // Shows the last play's symbols and fills prizeValues from every play, because the
                // per-reel reveals that normally fill them will not run.
                grid.modularGrid.SetSymbols(freeplaysData.plays[freeplaysData.plays.Length - 1].symbols);
                SetFirelinkSymbolValueOnSkip();
            }
            layout.Skip(prize);
            if (collectRoutine != null)
            {
                StopCoroutine(collectRoutine);
                // The collect routine runs on this component, so it is stopped here; the manager's
                // own coroutines are stopped as well.
                collect.StopAllCoroutines();
            }
            collect.Skip();
            grid.Skip();
            
            // A non-zero delay makes EndBonusRoutine take a "Skip" game recall, which the normal
            // finish with zero delay does not.
            StartCoroutine(EndBonusRoutine(1f));
        }

        private IEnumerator StartTransitionInRoutine()
        {
            InvokeOnTransitionInStartEvent();

            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start IN Transition");
            // The main sequence is not started here: the title intro inside PlayTransitionVideo
            // calls StartMainRoutine when it completes.
            yield return PlayTransitionVideo(true);

            InvokeOnTransitionInEndEvent();
            InvokeOnBonusStartedEvent();

            PlayPotIntroAnims();
        }

        private void StartMainRoutine()
        {
            donkeyAnimCntrl.PlayIdleAnim();
            mainRoutine = MainRoutine();
            StartCoroutine(mainRoutine);
        }

        private IEnumerator MainRoutine()
        {
            Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Babes_Idle");
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start Main sequence Bonus");

            yield return _Core._Scripts.Utility.WaitForSecondsCustom.Get(DelayBeforeFirstReveal);
            layout.ActivateSkipButton(true);
            coinBagPersistenceMeter.EmptyPersistenceMeter();

            for (int i = 0; i < freeplaysData.PlaysCount; i++)
            {
                // Set before PlayWithData so that this play's reel reveals look up prizes in the
                // matching ticket entry.
                currentIndex = i;
                Singleton<AbstractGameLayout>.Instance.cabinetLightController.Play("Babes_Idle");
                rgbBagLanded = false;
                Singleton<SoundManager>.Instance.PlaySingle("DFR2_fs_increment");
                layout.UpdateNumberOfPlays();
                // The grid plays freeplaysData.plays[i], while prizes and special symbols come
                // from gridData.currentTicket.play.freeplays[i]; both use the same i, so the two
                // arrays must be in the same order.
                grid.modularGrid.PlayWithData(freeplaysData.plays[i]);
                specialSymbols = GetNewlyArrivedSpecialSymbol(i);
                
                // During this wait the OnReelRevealed handler fills prizeValues and the jackpot
                // flags that PlayPotWinAnims reads right after.
                yield return grid.WaitingReveal;
                PlayResultVideoRandomly();
                
                // A newly landed special symbol resets the layout's plays counter before the next
                // play.
                if (specialSymbols.Count > 0)
                {
                    layout.ResetNumberOfPlays();
                    yield return _Core._Scripts.Utility.WaitForSecondsCustom.Get(0.1f);
                }
                
                // The recall label uses the zero-based index, so the first play is recorded as
                // "Free Play #0".
                Singleton<AbstractGameController>.Instance.TakeGameRecall($"Free Play #{i}");
                PlayPotWinAnims();

                // The loop ends early once every slot holds a firelink symbol, even with plays
                // left.
                if (grid.modularGrid.SlotsFullWithFirelinkSymbol)
                {
                    break;
                }
            }

            layout.ActivateSkipButton(false);
            yield return _Core._Scripts.Utility.WaitForSecondsCustom.Get(DelayToCollectPrizes);

            donkeyAnimCntrl.PlayBigWinAnimation();
            // Stored so Skip can stop it; each collected prize reaches layout.UpdateWinValue
            // through OnCollectPrize.
            collectRoutine = StartCoroutine(collect.Collect(grid, prizeValues));
            yield return collectRoutine;
            // With zero delay, the normal path takes no "Skip" recall.
            yield return EndBonusRoutine(0f);
        }

        /// <summary>
        /// Lists the special symbols (p20 to p23) that sit in a cell this play but were not any
        /// special symbol in the same cell last play; on the first play every special symbol
        /// counts. For example, p20 last play and p21 now is not counted, while an ordinary symbol
        /// last play and p21 now is. Duplicates are kept, and rgbBagLanded is set when p21, p22 or
        /// p23 is among them.
        /// </summary>
        private List<string> GetNewlyArrivedSpecialSymbol(int index)
        {
            List<string> result = new List<string>();
            var currentPlaySimbols = gridData.currentTicket.play.freeplays[index].play.symbols;
            // Cells are indexed [reel][row], and the previous play is read with the same indices,
            // so both plays must have the same shape.
            var previousPlaySimbols = index > 0 ? gridData.currentTicket.play.freeplays[index - 1].play.symbols : null;

            for (int iReel = 0; iReel < currentPlaySimbols.Length; iReel++)
            {
                for (int iSymbol = 0; iSymbol < currentPlaySimbols[iReel].Length; iSymbol++)
                {
                    var currentSymbol = currentPlaySimbols[iReel][iSymbol];
                    var isSpecialSymbolOnlyInCurrentPlay = (currentSymbol == "p20" ||
                                                            currentSymbol == "p21" ||
                                                            currentSymbol == "p22" ||
                                                            currentSymbol == "p23") && 
                                                           (previousPlaySimbols == null || 
                                                            (previousPlaySimbols[iReel][iSymbol] != "p20" &&
                                                             previousPlaySimbols[iReel][iSymbol] != "p21" &&
                                                             previousPlaySimbols[iReel][iSymbol] != "p22" &&
                                                             previousPlaySimbols[iReel][iSymbol] != "p23"));
                    if (isSpecialSymbolOnlyInCurrentPlay)
                    {
                        result.Add(currentPlaySimbols[iReel][iSymbol]);
                    }
                }
            }

            rgbBagLanded = result.Contains("p21") || result.Contains("p22") || result.Contains("p23");
            return result;
        }

        /// <summary>
        /// Fills the prize values of one reel for one play. For every linked prize and every row
        /// whose mask is set on that reel, it writes the prize at reel + 5 × row (reel 1, row 2
        /// gives 11) and records a jackpot trigger for the symbol there. A later linked prize on
        /// the same cell overwrites an earlier one, plays with no linked prizes change nothing, and
        /// the whole array is then pushed to the grid.
        /// </summary>
        private void SetFirelinkSymbolValue(int index, int reelIndex)
        {
            var gridSymbols = gridData.currentTicket.play.freeplays[index].play.symbols;
            var linkedPrizes = gridData.currentTicket.play.freeplays[index].play.linked_prizes;
            if (linkedPrizes == null)
            {
                return;
            }

            for (int iLinkedLineResult = 0; iLinkedLineResult < linkedPrizes.Length; iLinkedLineResult++)
            {
                for (int iSymbol = 0; iSymbol < linkedPrizes[iLinkedLineResult].symbols[0].Length; iSymbol++)
                {
                    for (int iSlotId = 0; iSlotId < linkedPrizes[iLinkedLineResult].symbols.Length; iSlotId++)
                    {
                        if (linkedPrizes[iLinkedLineResult].symbols[reelIndex][iSymbol])
                        {
                            prizeValues[reelIndex + 5 * iSymbol] = linkedPrizes[iLinkedLineResult].prize;
                            SetjackpotTriggers(gridSymbols[reelIndex][iSymbol]);
                        }
                    }
                }
            }

            grid.SetFirelinkSymbolsValues(prizeValues);
        }

        /// <summary>
        /// Skip counterpart: walks every play's linked prizes over all reels at once, so later
        /// plays overwrite earlier ones on the same cell. It sets no jackpot triggers, and the grid
        /// is updated once at the end.
        /// </summary>
        private void SetFirelinkSymbolValueOnSkip()
        {
            for (int i = 0; i < gridData.currentTicket.play.freeplays.Length; i++)
            {
                var linkedPrizes = gridData.currentTicket.play.freeplays[i].play.linked_prizes;
                if (linkedPrizes == null)
                {
                    continue;
                }
                for (int iLinkedLineResult = 0; iLinkedLineResult < linkedPrizes.Length; iLinkedLineResult++)
                {
                    for (int iSymbol = 0; iSymbol < linkedPrizes[iLinkedLineResult].symbols[0].Length; iSymbol++)
                    {
                        for (int iSlotId = 0; iSlotId < linkedPrizes[iLinkedLineResult].symbols.Length; iSlotId++)
                        {
                            if (linkedPrizes[iLinkedLineResult].symbols[iSlotId][iSymbol])
                            {
                                prizeValues[iSlotId + 5 * iSymbol] = linkedPrizes[iLinkedLineResult].prize;
                            }
                        }
                    }
                }
            }
            grid.SetFirelinkSymbolsValues(prizeValues);
        }

        /// <summary>
        /// Shared end of the bonus for both the normal finish and Skip. The transition video starts
        /// preparing before the optional delay, so preparing overlaps that wait. The out transition
        /// begins only once the video is prepared, and InvokeOnBonusEndedEvent comes last.
        /// </summary>
        private IEnumerator EndBonusRoutine(float delayToStart)
        {
            donkeyAnimCntrl.StopBigWinAnim();
            
            yield return _Core._Scripts.Utility.WaitForSecondsCustom.Get(2f);
            transitionVideo.Prepare();
            OnBonusProgressEnded?.Invoke();
            yield return _Core._Scripts.Utility.WaitForSecondsCustom.Get(delayToStart);
            if (delayToStart > 0f)
            {
                Singleton<AbstractGameController>.Instance.TakeGameRecall("Skip");
            }

            yield return transitionVideo.waitUntilPrepared;
            logger.PLAYER_DEBUG(GameLogCategory.GAME_FEATURE, "Start OUT Transition");

            InvokeOnTransitionOutStartEvent();
            
            yield return PlayTransitionVideo(false);

            InvokeOnTransitionOutEndEvent();
            InvokeOnBonusEndedEvent(true);
        }

        /// <summary>
        /// On the way in, the coin effect plays after 2 s. After 0.5 s more, the title intro starts
        /// with StartMainRoutine as its completion callback and Skip as its skip callback, and 1 s
        /// later the cover-screen event fires. On the way out, the coin effect plays, and after 1.5
        /// s the cover-screen event fires and the pots play their outros. Both paths end with
        /// PlaySoundTrack.
        /// </summary>
        private IEnumerator PlayTransitionVideo(bool transitionIn)
        {
            Singleton<SoundManager>.Instance.PlayTrack("DFR2_miners_gold_transition");
            if (transitionIn)
            {
                yield return _Core._Scripts.Utility.WaitForSecondsCustom.Get(2f);
                coinTransitionVfx.Play();
                
                yield return new WaitForSeconds(0.5f);
        
                featureTitleAnimCntrl.ShowFeatureIntroAnim("intro_Miners_gold", "loop_Miners_gold",StartMainRoutine, () => Skip(layout.SkipButton));
                Singleton<SoundManager>.Instance.PlaySingle("DFR2_luckylease_intro");
        
                yield return new WaitForSeconds(1f);
                OnTransitionInCoverScreen?.Invoke();
            }
            else
            {
                coinTransitionVfx.Play();
                yield return new WaitForSeconds(1.5f);
                OnTransitionOutCoverScreen.Invoke();
                PlayPotOutroAnims();
            }
            
            PlaySoundTrack();
        }

        private void PlayResultVideoRandomly()
        {
        }

        private void PlayNearSpinAnimtion()
        {
        }

        /// <summary>
        /// p21 sets red, p22 blue and p23 green; any other id, including p20, sets nothing.
        /// </summary>
        private void SetjackpotTriggers(string symbolID)
        {
            if (symbolID == "p21")
            {
                triggeredRedBag = true;
                return;
            }
            if (symbolID == "p22")
            {
                triggeredBlueBag = true;
                return;
            }
            if (symbolID == "p23")
            {
                triggeredGreenBag = true;
            }
        }

        /// <summary>
        /// Only one pot animates per play, by priority red, then blue, then green; if red and green
        /// both triggered, only red plays. All flags are then cleared for the next play.
        /// </summary>
        private void PlayPotWinAnims()
        {
            if (triggeredRedBag)
            {
                redPot.PlayAnimRoutine(WinSuffix);
            }
            else if (triggeredBlueBag)
            {
                bluePot.PlayAnimRoutine(WinSuffix);
            }
            else if (triggeredGreenBag )
            {
                greenPot.PlayAnimRoutine(WinSuffix);
            }

            triggeredRedBag = triggeredBlueBag = triggeredGreenBag = false;
        }

        /// <summary>
        /// All three pots play their intro once the transition in has finished.
        /// </summary>
        private void PlayPotIntroAnims()
        {
            redPot.PlayAnimRoutine(IntroSuffix);
            bluePot.PlayAnimRoutine(IntroSuffix);
            greenPot.PlayAnimRoutine(IntroSuffix);
        }

        private void PlayPotOutroAnims()
        {
            redPot.PlayAnim(OutroSuffix, false);
            bluePot.PlayAnim(OutroSuffix, false);
            greenPot.PlayAnim(OutroSuffix, false);
            redPot.SetVisible(false);
            greenPot.SetVisible(false);
            bluePot.SetVisible(false);
        }
    }

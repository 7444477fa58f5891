/*
 * Drives a slot grid through each spin. The reveal-out phase hides every slot step by step while
 * blurred reel objects loop. Bonus symbols may then be swapped out and the result symbols applied.
 * The reveal-in phase then stops each reel and animates its slots in, one step at a time. Step
 * order comes from defaultRevealSlotSteps, which lists slot indices per step, and step N drives
 * bf_Reels[N]. In Server input mode PlayReveal goes straight to RevealEndRoutineForServer, and
 * Reveal_Routine (started through RevealRoutine) stops after the hide phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Core._Scripts.Utility;
using com.telbeno.cabinet;
using QuavoVia.Pool;
using ScriptsSharedByGames.Utils;
using UnityEngine;
using UnityEngine.Events;
using Random = System.Random;

namespace Games.BF._Scripts
{
    public class BFGridBase<GRIDSLOT> : AbstractGrid where GRIDSLOT : BFGridSlotBase
    {
        /// <summary>
        /// Optional coroutine hooks, each invoked once per reveal and yielded on. When one is
        /// unset, the yield of null costs a single frame.
        /// </summary>
        public Func<IEnumerator> BeforeRevealInRoutine;
        public Func<IEnumerator> AfterRevealInRoutine;
        public Func<IEnumerator> BeforeRevealOutRoutine;
        
        [SerializeField] protected BFRevealInSlotAnimationBehaviour revealInAnimationBehaviour;
        [SerializeField] protected BFRevealOutSlotAnimationBehaviour revealOutAnimationBehaviour;
        
        /// <summary>
        /// SubstituteBonusSymbols compares this with a uniform 0 to 1 draw when the ticket has no
        /// prizes. Substitution runs only when the draw exceeds it, so 0.3 substitutes about 70% of
        /// the time.
        /// </summary>
        [SerializeField] protected float substitutionFrequency;
        
        /// <summary>
        /// AssembleSlots turns each list index into grid coordinates through bounds, so the order
        /// of this list decides which slot each reveal-step index refers to.
        /// </summary>
        [field: SerializeField] public List<GRIDSLOT> slotsList { get; protected set; }

        #region ReelBlur
        
        /// <summary>
        /// Reel blur objects are indexed by reveal step: step N starts and stops bf_Reels[N]. There
        /// must be at least as many reels as reveal steps.
        /// </summary>
        [Header("Blur Reel Settings")]
        [SerializeField] private BF_Reel[] bf_Reels;
        /// <summary>
        /// Sprites are scattered at random over every reel symbol at the start of each reveal. The
        /// list must not be empty, since Next(0) returns 0 and the indexing then fails.
        /// </summary>
        [SerializeField] private List<Sprite> symbolSprites;
        /// <summary>
        /// startDelay and spinSpeed are passed to StartSpining for each reel during the reveal-out.
        /// </summary>
        [SerializeField] private float startDelay;
        [SerializeField] private float spinSpeed;
        /// <summary>
        /// Waited in scaled time before each reveal-in step stops its reel.
        /// </summary>
        [SerializeField] private float reelDelay;
        /// <summary>
        /// This only toggles the reel objects' active state in Reveal_Routine. Reveal-out and
        /// reveal-in still start and stop the reels either way.
        /// </summary>
        [Tooltip("If true, the machine spins. If false, it uses cascading.")] [SerializeField] private bool canSpin;
        
        #endregion
        
        private readonly List<SymbolType> removedSymbolsForScatterExpectations = new List<SymbolType>(){SymbolType.bonus, SymbolType.FEATURE,
            SymbolType.MULT2X, SymbolType.RND_1, SymbolType.RND_10, SymbolType.RND_100, SymbolType.PAYER_COIN, SymbolType.PAYER_GOLD};
        
        private readonly List<SymbolType> expectationSymbols = new List<SymbolType>{SymbolType.LARGE_BAG, SymbolType.SMALL_BAG, SymbolType.MULT2X,
            SymbolType.bonus, SymbolType.FEATURE, SymbolType.TWO_CLUB, SymbolType.THREE_CLUB, SymbolType.FOUR_CLUB, SymbolType.FIVE_CLUB};
        
        /// <summary>
        /// Reusable yield instructions built in Start. Each blocks a coroutine while any slot has
        /// the matching state flag set.
        /// </summary>
        protected WaitWhile waitSymbolsAppearing;
        protected WaitWhile waitSymbolsTriggering;
        protected WaitWhile waitSymbolsHiding;
        protected WaitWhile waitSymbolsExpecting;
        
        [Header("SFX")]
        private AudioPoolObject m_AudioPool;
        [SerializeField] private CustomAudioClip m_ReelSpinSFX;
        
        /// <summary>
        /// Symbol indices shielded from substitution. Bonus symbols at these indices stay, and any
        /// symbol found here is dropped from the replacement pool.
        /// </summary>
        private readonly int[] firstColumnIndices = {10, 15, 20};
        /// <summary>
        /// Candidates that ExecuteSubstitution picks from when replacing bonus symbols.
        /// </summary>
        private List <SymbolType> substituteSymbols = new List<SymbolType>();
        /// <summary>
        /// Pairs of (reveal step, position within step) that both reveal routines pass over, so
        /// that slot is neither hidden nor animated in. (0, 1) is the second slot of the first
        /// step.
        /// </summary>
        private readonly List<Vector2> skipValues = new List< Vector2>(){new Vector2(0, 1)};

        public event Action<int> OnColumnRevealInEnded;
        public event Action<int> OnColumnRevealInBegin;

        public override List<SymbolType> ExpectationSymbols => expectationSymbols;

        public override List<SymbolType> RemovedSymbolsForScatterExpectations => removedSymbolsForScatterExpectations;

        public event Action<int> OnRevealAppearStepStarted;

        /// <summary>
        /// This getter has no body, so it returns null here. Any subclass that reveals must
        /// override it, or reading Length throws.
        /// </summary>
        protected virtual int[][] defaultRevealSlotSteps { get; }

        /// <summary>
        /// Builds the state waits, then forwards appear begin and end from the slots at (0..4, 0)
        /// as column events carrying the slot's x coordinate. Only the slot at y 0 of each x is
        /// watched, so its timing stands for the whole column.
        /// </summary>
        protected virtual void Start()
        {
            waitSymbolsAppearing = new WaitWhile(() => {
                for (int i = 0; i < slots.Count; i++) {
                    if (slots[i].isAppearing) {
                        return true;
                    }
                }
                return false;
            });
            waitSymbolsTriggering = new WaitWhile(() => {
                for (int i = 0; i < slots.Count; i++) {
                    if (slots[i].isTriggering) {
                        return true;
                    }
                }
                return false;
            });
            waitSymbolsHiding = new WaitWhile(() => {
                for (int i = 0; i < slots.Count; i++) {
                    if (slots[i].isHiding) {
                        return true;
                    }
                }
                return false;
            });
            waitSymbolsExpecting = new WaitWhile(() => {
                for (int i = 0; i < slots.Count; i++) {
                    if (slots[i].isExpecting) {
                        return true;
                    }
                }
                return false;
            });

            void onSymbolColumnRevealInEnded(AbstractGridSlot slot)
            {
                OnColumnRevealInEnded?.Invoke(slot.GetCoords().x);
            }

            void onSymbolColumnRevealInBegin(AbstractGridSlot slot)
            {
                OnColumnRevealInBegin?.Invoke(slot.GetCoords().x);
            }

            this.GetGridSlot<GRIDSLOT>(0, 0).OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
            this.GetGridSlot<GRIDSLOT>(1, 0).OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
            this.GetGridSlot<GRIDSLOT>(2, 0).OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
            this.GetGridSlot<GRIDSLOT>(3, 0).OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
            this.GetGridSlot<GRIDSLOT>(4, 0).OnSymbolAppearEndsEvent += onSymbolColumnRevealInEnded;
            
            this.GetGridSlot<GRIDSLOT>(0, 0).OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
            this.GetGridSlot<GRIDSLOT>(1, 0).OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
            this.GetGridSlot<GRIDSLOT>(2, 0).OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
            this.GetGridSlot<GRIDSLOT>(3, 0).OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
            this.GetGridSlot<GRIDSLOT>(4, 0).OnSymbolAppearBeginsEvent += onSymbolColumnRevealInBegin;
           
        }

        /// <summary>
        /// The paired subscribe and unsubscribe keeps the static event from calling StopReel on a
        /// disabled grid.
        /// </summary>
        private void OnEnable()
        {
            BFGameController.OnServerTicketFail += StopReel;
        }

        private void OnDisable()
        {
            BFGameController.OnServerTicketFail -= StopReel;
        }

        /// <summary>
        /// Turns looping off on every reel when the server ticket fails, so the reels started by
        /// RevealOut_Routine stop looping.
        /// </summary>
        private void StopReel()
        {
            for(int i=0;i<bf_Reels.Length;i++)
            {
                bf_Reels[i].SetLoopStatus(false);
            }
        }


        /// <summary>
        /// Maps index i through bounds to coordinates and appends the slot to slots, which the
        /// reveal-step indices read from.
        /// </summary>
        protected override void AssembleSlots()
        {
            for (int i = 0; i < slotsList.Count; i++)
            {
                GRIDSLOT slot = slotsList[i];
                slot.SetCoords(GridExtensions.OneToBiDimensionalIterator(bounds, i));
                slots.Add(slot);
            }
        }

        /// <summary>
        /// The finished event is raised only after base.EndReveal has returned.
        /// </summary>
        protected override void EndReveal()
        {
            base.EndReveal();
            InvokeRevealFinishedEvent();
        }

        /// <summary>
        /// Public entry that starts Reveal_Routine on this object. In Server mode that run only
        /// hides the slots.
        /// </summary>
        public void RevealRoutine()
        {
            StartCoroutine(Reveal_Routine());
        }

        /// <summary>
        /// The cast assumes the controller is a BFGameController. Otherwise as yields null and the
        /// ! only silences the compiler, so reading SelectedInputMode throws.
        /// </summary>
        protected override void PlayReveal()
        {
            // In Server input mode the spin and hide phase is skipped, and the grid goes
            // straight to substitution and reveal-in.
            if((Singleton<AbstractGameController>.Instance as BFGameController)!.SelectedInputMode == InputMode.Server)
            {
                StartCoroutine(RevealEndRoutineForServer());
                return;
            }

            base.PlayReveal();
        }

        /// <summary>
        /// Same tail as the non-Server branch of Reveal_Routine. Keep the two in step.
        /// </summary>
        protected IEnumerator RevealEndRoutineForServer()
        {
            // Substitution must come before SetSymbols, since it rewrites currentData.symbols in
            // place.
            SubstituteBonusSymbols();
            SetSymbols(currentData.symbols);
        
            yield return BeforeRevealInRoutine?.Invoke();
            yield return RevealIn_Routine();
        
            // Stops the spin sound held in m_AudioPool, which the latest Reveal_Routine started.
            Singleton<SoundManager>.Instance.StopSource(m_AudioPool);
            
            yield return AfterRevealInRoutine?.Invoke();
            // Holds the finished grid for the Grid RevealEndDelay setting before EndReveal.
            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "RevealEndDelay"), true);
        
            EndReveal();
        }

        /// <summary>
        /// Randomises the blur reels and shows or hides them, then runs the hide phase. Outside
        /// Server mode it then fills in the result and reveals it.
        /// </summary>
        protected override IEnumerator Reveal_Routine()
        {
            // Call our block of code that triggers Reel Blur opposed to grid tilt
            Random rand = new Random();
            foreach (BF_Reel reel in bf_Reels) {
                foreach (SpriteRenderer s in reel.Symbols) {
                    // Each reel symbol gets an independent random pick from symbolSprites.
                    s.sprite = symbolSprites[rand.Next(symbolSprites.Count)];
                }

                reel.gameObject.SetActive(canSpin);
            }


            yield return BeforeRevealOutRoutine?.Invoke();
            
            // reveal out reveal in system
            m_AudioPool = Singleton<SoundManager>.Instance.PlayTimeline(m_ReelSpinSFX, EAudioType.SFX);
            yield return RevealOut_Routine();
            // In Server input mode this routine only hides. The reveal-in comes from
            // RevealEndRoutineForServer.
            if((Singleton<AbstractGameController>.Instance as BFGameController)!.SelectedInputMode != InputMode.Server)
            {
                SubstituteBonusSymbols();
                SetSymbols(currentData.symbols);
                yield return BeforeRevealInRoutine?.Invoke();
                yield return RevealIn_Routine();
            
                Singleton<SoundManager>.Instance.StopSource(m_AudioPool);
                
                yield return AfterRevealInRoutine?.Invoke();
                yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "RevealEndDelay"), true);
            
                EndReveal();
            }
        }

        /// <summary>
        /// Skipped for bonus rounds and when no ticket is attached. A ticket with prizes always
        /// substitutes; one without prizes substitutes only when the random draw is above
        /// substitutionFrequency.
        /// </summary>
        private void SubstituteBonusSymbols()
        {
            var controller = Singleton<AbstractGameController>.InstanceAs<BFGameController>();
            // The cast assumes currentData is BFGridData. Otherwise as yields null and reading
            // currentTicket throws.
            var currentTicket = (currentData as BFGridData)!.currentTicket;
            if (!currentData.IsBonus && currentTicket != null) {
                if (currentTicket.play.prizes != null) {
                    ExecuteSubstitution();
                } else if (UnityEngine.Random.Range(0f, 1f) > substitutionFrequency) {
                    ExecuteSubstitution();
                }
            }

            void ExecuteSubstitution()
            {
                // Snapshot of the symbols at the shielded indices. Substitutes matching any of
                // them are excluded, so a replacement never repeats one of those symbols.
                var firstColumnSymbols = new[]
                {
                    currentData.symbols[firstColumnIndices[0]],
                    currentData.symbols[firstColumnIndices[1]],
                    currentData.symbols[firstColumnIndices[2]]
                };
                var filteredSymbols =
                    substituteSymbols.FindAll(x => x.In(firstColumnSymbols) == false);
                // Every symbol from controller.BonusSymbols outside the shielded indices is
                // replaced by an independent pick; Range(int, int) excludes its upper bound. For
                // example, with bonus symbols at indices 3 and 15, index 3 is replaced and 15 is
                // left.
                for (var i = 0; i < currentData.symbols.Length; i++) {
                    if (currentData.symbols[i].In(controller.BonusSymbols)
                        && i.In(firstColumnIndices) == false) {
                        currentData.symbols[i] = filteredSymbols[UnityEngine.Random.Range(0, filteredSymbols.Count)];
                    }
                }
            }
        }

        /// <summary>
        /// Copies symbols onto slots by index and stops at whichever list is shorter. For example,
        /// 15 slots and 12 symbols leave slots 12 to 14 untouched.
        /// </summary>
        public override void SetSymbols(SymbolType[] symbols)
        {
            for (int i = 0; i < Slots.Count; i++)
            {
                if (i > symbols.Length - 1)
                    break;

                (Slots[i] as BFGridSlotBase).SetSymbol(symbols[i]);
            }
        }

        /// <summary>
        /// x is the reveal step and y the position inside that step. The Vector2 values are built
        /// from whole numbers.
        /// </summary>
        protected bool IsInSkipList(int x, int y)
        {
            for (int i = 0; i < skipValues.Count; i++)
            {
                if(skipValues[i]==new Vector2(x,y))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Per step, stops that step's reel, then sets each slot symbol's in-animation behaviour
        /// before Appear, because BFGridSlotSymbolBase.Appear reads it. With 5 steps that makes 5
        /// reelDelay waits and 4 column intervals. It ends only once no slot is still appearing.
        /// </summary>
        protected virtual IEnumerator RevealIn_Routine()
        {
            InvokeRevealSymbolsInStartedEvent();

            int revealSteps = defaultRevealSlotSteps.Length;
            int revealStep = 0;

            while (revealStep < revealSteps)
            {
                int[] currentStep = defaultRevealSlotSteps[revealStep];
                
                // Uses scaled time, so time-scale changes stretch this delay.
                yield return new WaitForSeconds(reelDelay);
                bf_Reels[revealStep].SetLoopStatus(false);
                for (int i = 0; i < currentStep.Length; i++)
                {
                    if(IsInSkipList(revealStep,i))
                        continue;

                    int id = currentStep[i];

                    GRIDSLOT slot = slots[id] as GRIDSLOT;
                    slot.GetSlotSymbol<BFGridSlotSymbolBase>().revealInAnimationBehaviour = GetSlotAnimationInBehaviour();
                    slot.Appear();
                }
                
                // The hook runs after this step's Appear calls and before the interval wait.
                OnRevealInStep(revealStep,currentStep);
                
                // By default every step except the last waits, and overrides can change this
                // pacing.
                if (WaitForRevealStep(revealStep,defaultRevealSlotSteps))
                    yield return WaitForSecondsCustom.Get(GetRevealInColumnInterval(), true);
                
                revealStep++;
            }
            
            // Waits for all slots, not just the last step, to finish appearing before raising the
            // ended event.
            yield return waitSymbolsAppearing;

            InvokeRevealSymbolsInEndedEvent();
        }

        protected virtual float GetRevealInColumnInterval()
        {
            return AbstractGameController.GetFloatSetting("Grid", "RevealInColumnInterval");
        }

        /// <summary>
        /// Returns false only for the last index. For example, with 5 steps, index 4 skips the
        /// trailing interval.
        /// </summary>
        protected virtual bool WaitForRevealStep(int currentStep, int[][] revealSteps)
        {
            return currentStep != revealSteps.Length - 1;
        }

        /// <summary>
        /// Hides every step in a single frame with no delay between them, starting each step's reel
        /// as its slots are hidden. It then waits until no slot is hiding, plus the Grid
        /// RevealOutEndDelay setting.
        /// </summary>
        protected virtual IEnumerator RevealOut_Routine()
        {
            InvokeRevealSymbolsOutStartedEvent();
            
            int revealSteps = defaultRevealSlotSteps.Length;
            for (int revealStep = 0; revealStep < revealSteps; revealStep++)
            {
                int[] currentRevealStep = defaultRevealSlotSteps[revealStep];
                for (int i = 0; i < currentRevealStep.Length; i++)
                {
                    if (IsInSkipList(revealStep, i))
                    {
                        continue;
                    }

                    int id = currentRevealStep[i];

                    GRIDSLOT slot = slots[id] as GRIDSLOT;

                    // BFGridSlotSymbolBase.Hide takes its animation from this field, so it is set
                    // before Hide.
                    slot.GetSlotSymbol<BFGridSlotSymbolBase>().revealOutAnimationBehaviour = revealOutAnimationBehaviour;
                    slot.Hide();
                }
                // Looping is turned on here. RevealIn_Routine turns it off one reel per step, and
                // StopReel turns it off for all reels at once.
                bf_Reels[revealStep].SetLoopStatus(true);
                bf_Reels[revealStep].StartSpining(spinSpeed, startDelay, null);
                
                OnRevealOutStep(revealStep,currentRevealStep);
            }

            yield return waitSymbolsHiding;

            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "RevealOutEndDelay"), true);
            
            InvokeRevealSymbolsOutEndedEvent();
        }

        protected void InvokeOnStepRevealStarted(int step)
        {
            OnRevealAppearStepStarted?.Invoke(step);
        }

        protected virtual void OnRevealInStep(int stepsIndex, int[] steps)
        { }

        protected virtual void OnRevealOutStep(int stepsIndex, int[] steps)
        { }

        /// <summary>
        /// RevealIn_Routine calls this once per slot shown, so an override can return a different
        /// behaviour on each call.
        /// </summary>
        protected virtual SlotSymbolAnimationBehaviour GetSlotAnimationInBehaviour()
        {
            return revealInAnimationBehaviour;
        }

    }
    
}

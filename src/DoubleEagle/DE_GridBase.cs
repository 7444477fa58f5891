using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using _Core._Scripts.Utility;
using Random = System.Random;

namespace DoubleEagle
{
    /// <summary>
    /// Grid of this game. Slot coordinates follow slotsList order. A reveal hides every slot while
    /// the blurred reels spin, swaps the symbols, then shows the slots step by step as
    /// defaultRevealSlotSteps lists them, stopping each step's reel first.
    /// </summary>
    public class DE_GridBase<GRIDSLOT> : AbstractGrid where GRIDSLOT : DE_GridSlotBase
    {
        [SerializeField] protected DE_RevealInSlotAnimationBehaviour revealInAnimationBehaviour;
        [SerializeField] protected DE_RevealOutSlotAnimationBehaviour revealOutAnimationBehaviour;

        [field: SerializeField] public List<GRIDSLOT> slotsList { get; protected set; } = new List<GRIDSLOT>();

        [SerializeField] private List<SymbolType> expectationSymbols = new List<SymbolType>();
        [SerializeField] private List<SymbolType> removedSymbolsForScatterExpectations = new List<SymbolType>();
        public override List<SymbolType> ExpectationSymbols => expectationSymbols;
        public override List<SymbolType> RemovedSymbolsForScatterExpectations => removedSymbolsForScatterExpectations;

        [Header("Blur Reel Settings")]
        public DE_Reel[] de_Reels = new DE_Reel[0];
        [SerializeField] private List<Sprite> symbolSprites = new List<Sprite>();
        [SerializeField] protected float spinSpeed;
        [SerializeField] protected float startDelay;
        [SerializeField] protected float reelDelay;
        [Tooltip("If true, the machine spins. If false, it uses cascading.")]
        public bool canSpin;

        protected WaitWhile waitSymbolsAppearing;
        protected WaitWhile waitSymbolsHiding;

        /// <summary>
        /// Hooks run during the reveal. An unset hook yields null, which waits one frame.
        /// </summary>
        public Func<IEnumerator> BeforeRevealInRoutine;
        public Func<IEnumerator> AfterRevealInRoutine;
        public Func<IEnumerator> BeforeRevealOutRoutine;

        public event Action<int> OnColumnRevealInEnded;
        public event Action<int> OnColumnRevealInBegin;

        /// <summary>
        /// Each inner array holds the slot indexes shown together in one step. The default is one
        /// column of a five-wide, three-high grid per step: step 2 shows slots 2, 7 and 12.
        /// </summary>
        protected virtual int[][] defaultRevealSlotSteps { get; } =
        {
            new[] { 0, 5, 10 },
            new[] { 1, 6, 11 },
            new[] { 2, 7, 12 },
            new[] { 3, 8, 13 },
            new[] { 4, 9, 14 },
        };

        private static bool IsSinglePlay =>
            Singleton<AbstractGameController>.Instance.SelectedInputMode == InputMode.Server;

        protected virtual void Start()
        {
            // Each wait polls every slot per frame and ends once no slot has the flag.
            waitSymbolsAppearing = new WaitWhile(() => slots.Exists(slot => slot.isAppearing));
            waitSymbolsHiding = new WaitWhile(() => slots.Exists(slot => slot.isHiding));

            // Only the row-0 slot of each of the five columns is subscribed, so each column event
            // fires once per column with its x.
            for (int column = 0; column < 5; column++)
            {
                GRIDSLOT slot = this.GetGridSlot<GRIDSLOT>(column, 0);
                slot.OnSymbolAppearEndsEvent += s => OnColumnRevealInEnded?.Invoke(s.GetCoords().x);
                slot.OnSymbolAppearBeginsEvent += s => OnColumnRevealInBegin?.Invoke(s.GetCoords().x);
            }
        }

        protected override void AssembleSlots()
        {
            for (int i = 0; i < slotsList.Count; i++)
            {
                GRIDSLOT slot = slotsList[i];
                slot.SetCoords(GridExtensions.OneToBiDimensionalIterator(bounds, i));
                slots.Add(slot);
            }
        }

        protected override void EndReveal()
        {
            base.EndReveal();
            InvokeRevealFinishedEvent();
        }

        /// <summary>
        /// Starts the spin before the ticket is there. In single play the reveal then stops after
        /// the out phase, and the ticket's PlayWithData reveals the symbols.
        /// </summary>
        public void RevealRoutine()
        {
            StartCoroutine(Reveal_Routine());
        }

        protected override void PlayReveal()
        {
            if (IsSinglePlay)
            {
                StartCoroutine(RevealEnd_Routine());
                return;
            }

            base.PlayReveal();
        }

        protected override IEnumerator Reveal_Routine()
        {
            // The strip sprites are random filler; the symbols shown come from currentData.
            Random random = new Random();
            foreach (DE_Reel reel in de_Reels)
            {
                if (symbolSprites.Count > 0)
                {
                    foreach (SpriteRenderer symbol in reel.Symbols)
                    {
                        symbol.sprite = symbolSprites[random.Next(symbolSprites.Count)];
                    }
                }

                reel.gameObject.SetActive(canSpin);
            }

            yield return BeforeRevealOutRoutine?.Invoke();
            yield return RevealOut_Routine();

            if (!IsSinglePlay)
            {
                yield return RevealEnd_Routine();
            }
        }

        /// <summary>
        /// Symbols change only after every old one is hidden, so the swap is never seen.
        /// </summary>
        private IEnumerator RevealEnd_Routine()
        {
            SetSymbols(currentData.symbols);
            yield return BeforeRevealInRoutine?.Invoke();
            yield return RevealIn_Routine();
            yield return AfterRevealInRoutine?.Invoke();
            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "RevealEndDelay"));
            EndReveal();
        }

        /// <summary>
        /// Symbols beyond the slot count are ignored; with fewer symbols, the extra slots keep
        /// theirs.
        /// </summary>
        public override void SetSymbols(SymbolType[] symbols)
        {
            for (int i = 0; i < Slots.Count && i < symbols.Length; i++)
            {
                Slots[i].SetSymbol(symbols[i]);
            }
        }

        public void SetRevealToEndState(SymbolType[] symbols)
        {
            SetRevealToEndState(symbols, null);
        }

        protected virtual IEnumerator RevealIn_Routine()
        {
            InvokeRevealSymbolsInStartedEvent();

            int revealSteps = defaultRevealSlotSteps.Length;
            for (int revealStep = 0; revealStep < revealSteps; revealStep++)
            {
                int[] step = defaultRevealSlotSteps[revealStep];

                // The step's reel stops looping reelDelay before its slots appear.
                if (canSpin)
                {
                    yield return new WaitForSeconds(reelDelay);
                    de_Reels[revealStep].SetLoopStatus(false);
                }

                for (int i = 0; i < step.Length; i++)
                {
                    GRIDSLOT slot = slots[step[i]] as GRIDSLOT;
                    // Read on every reveal so a subclass can pick another behaviour per spin.
                    slot.GetSlotSymbol<DE_GridSlotSymbolBase>().revealInAnimationBehaviour = GetSlotAnimationInBehaviour();
                    slot.Appear();
                }

                OnRevealInStep(revealStep, step);

                if (WaitForRevealStep(revealStep, defaultRevealSlotSteps))
                {
                    yield return WaitForSecondsCustom.Get(GetRevealInColumnInterval());
                }
            }

            // The steps only start the animations; this waits until every slot has appeared.
            yield return waitSymbolsAppearing;
            InvokeRevealSymbolsInEndedEvent();
        }

        protected virtual float GetRevealInColumnInterval()
        {
            return AbstractGameController.GetFloatSetting("Grid", "RevealInColumnInterval");
        }

        /// <summary>
        /// No pause follows the last step: five steps give four pauses.
        /// </summary>
        protected virtual bool WaitForRevealStep(int currentStep, int[][] revealSteps)
        {
            return currentStep != revealSteps.Length - 1;
        }

        /// <summary>
        /// Every step hides in the same frame and its reel starts looping until the reveal-in
        /// stops it.
        /// </summary>
        protected virtual IEnumerator RevealOut_Routine()
        {
            InvokeRevealSymbolsOutStartedEvent();

            int revealSteps = defaultRevealSlotSteps.Length;
            for (int revealStep = 0; revealStep < revealSteps; revealStep++)
            {
                int[] step = defaultRevealSlotSteps[revealStep];
                for (int i = 0; i < step.Length; i++)
                {
                    GRIDSLOT slot = slots[step[i]] as GRIDSLOT;
                    slot.GetSlotSymbol<DE_GridSlotSymbolBase>().revealOutAnimationBehaviour = revealOutAnimationBehaviour;
                    slot.Hide();
                }

                if (canSpin)
                {
                    de_Reels[revealStep].SetLoopStatus(true);
                    de_Reels[revealStep].StartSpining(spinSpeed, startDelay);
                }

                OnRevealOutStep(revealStep, step);
            }

            yield return waitSymbolsHiding;
            yield return WaitForSecondsCustom.Get(AbstractGameController.GetFloatSetting("Grid", "RevealOutEndDelay"));
            InvokeRevealSymbolsOutEndedEvent();
        }

        protected virtual void OnRevealInStep(int stepsIndex, int[] steps) { }

        protected virtual void OnRevealOutStep(int stepsIndex, int[] steps) { }

        protected virtual SlotSymbolAnimationBehaviour GetSlotAnimationInBehaviour()
        {
            return revealInAnimationBehaviour;
        }
    }
}

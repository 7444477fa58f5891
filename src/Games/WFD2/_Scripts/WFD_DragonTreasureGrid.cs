/*
 * Runs a sticky-symbol bonus grid across a sequence of free plays read from
 * bonusController.FreeplaysData, indexed by currentPlayIndex. Start hooks OnRevealInStart and
 * FinishReveal to the base grid's reveal events. When a reveal starts, newly landed sticky symbols
 * are unfaded and given their prize; when it finishes, they are recorded in stickySlots and the
 * play counter is reset. The red-egg case then sends trails from the egg to multiplier slots and
 * shows doubled values; otherwise jackpot indices are reassigned from the play data. Configure
 * clears sticky state between rounds, and SetGridEqualToFirstSpin and SetGridToLastSpin set the
 * grid directly from the play data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using _Core._Scripts;
using _Core._Scripts.Utility;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Playables;
using SlotsGame.SharedResources;

namespace Games.WFD2._Scripts
{
    public class WFD_DragonTreasureGrid : WFD_Grid
    {
        #region FIELDS

        [SerializeField] private WFD_DragonTreasureController bonusController;
        [SerializeField] private WFD_Grid mainGrid;
        [SerializeField] private WFD_FadeController fadeController;

        private WFD_GridData gridData;

        private const int INITIAL_NUMBER_OF_PLAYS = 3;

        /// <summary>
        /// Slot order matches the play data, so allSlots[i] shows symbols[i]; index i maps to
        /// column i % 5 and row i / 5 of the prize table.
        /// </summary>
        [SerializeField] private WFD_TreasureGridSlot[] allSlots;

        [SerializeField] private AnimationReferenceAsset basketIdleAnim;
        /// <summary>
        /// Indexed by redEggIdx, and the duration of the chosen animation sets how long
        /// PotraitFeature waits before the egg turns sticky.
        /// </summary>
        [SerializeField] private List<AnimationReferenceAsset> basketWinAnim;
        [SerializeField] private AnimationReferenceAsset basketAnticipationAnim;

        [SerializeField] private Transform redEggTrailPrefab;
        [SerializeField] private Transform redEggTrailParent;

        [SerializeField] private Transform basketAnchor;

        [SerializeField] private SymbolType[] possibleSymbols;

        [Header("Super Symbols")] [SerializeField]
        private WFD_GameLayout gameLayout;

        [SerializeField] private Transform winAmountPosition;
        [SerializeField] private Transform canvasParent;
        private List<GameObject> superSymbolsOnGrid = new List<GameObject>();
        private int frameSpawSuperEgg = 20;

        [Header("Shaker")] [SerializeField] private Transform[] shakeObjs;
        [SerializeField] private float shakeDuration;
        [SerializeField] private float shakeStrength;
        [SerializeField] private float basketWinInterval = 3.5f;
        [SerializeField] private float trailSpeed = .75f;
        [SerializeField] private int shakeVibrato;
        [SerializeField] private List<Vector3> shakeObjsInitPos = new List<Vector3>();
        [SerializeField] private float delayValueCollect = 1f;

        [Header("Timelines")] [SerializeField] private PlayableDirector dragonBlast;

        private readonly HashSet<int> superSymbolsToIgnore = new HashSet<int>();
        private Vector3 offsetSuperSymbol = new Vector3(0, 0, -0.14f);
        /// <summary>
        /// Slots locked for the rest of the bonus. OnRevealFinished, PotraitFeature and
        /// SetGridEqualToFirstSpin add to it, and Configure empties it.
        /// </summary>
        private List<WFD_TreasureGridSlot> stickySlots = new List<WFD_TreasureGridSlot>();
        /// <summary>
        /// -1 means no red egg. PotraitFeature uses this as an index into both allSlots and
        /// basketWinAnim, then sets it back to -1 when done.
        /// </summary>
        [HideInInspector] public int redEggIdx = -1;

        private CabinetLightController cabinetLightController;

        [Header("Sfx")] [SerializeField] private CustomAudioClip dragonFlyClip;
        [SerializeField] private CustomAudioClip popupEggClip;
        [SerializeField] private CustomAudioClip redEggZapCustomAudioClip;
        [SerializeField] private CustomAudioClip reddEggAnticipationCustomAudioClip;
        [SerializeField] private CustomAudioClip redEggWinCustomAudioClip;
        [SerializeField] private CustomAudioClip valueMultiplierCustomAudioClip;
        [SerializeField] private CustomAudioClip goldenEggWinCustomAudioClip;
        [SerializeField] private CustomAudioClip goldenLandWinCustomAudioClip;

        [field: SerializeField]
        protected WFD_DragonTreasureRevealStep RevealStep { get; private set; }

        [SerializeField] private List<SymbolType> symbolsToStick;
        [SerializeField] private List<SymbolType> jackpotSymbols;
        protected int totalPlays;
        /// <summary>
        /// Cleared at the end of both branches of OnRevealFinished, so it stays true until the
        /// post-reveal sequence, including red-egg trails, has finished.
        /// </summary>
        [HideInInspector] public bool IsSpinning;
        private int currentPlayIndex;
        /// <summary>
        /// Fixed pool of trail objects handed out round-robin by GetNextTrail, so no trail is
        /// instantiated during a reveal.
        /// </summary>
        private List<Transform> trailsPool = new List<Transform>();
        /// <summary>
        /// Configure sets this to -1 so the first GetNextTrail call returns pool entry 0.
        /// </summary>
        private int trailIndex;

        #endregion

        #region Events

        public event Action SuperSymbolSpawn;
        public event Action OnRevealStartedEvent;
        public event Action OnRevealEndedEvent;
        public event Action OnShakeEvent;
        public event Action OnRedEggLanded;

        #endregion

        #region Propertys

        public WFD_TreasureGridSlot[] AllSlots => allSlots;
        public ReadOnlyCollection<WFD_TreasureGridSlot> StickySlots => stickySlots.AsReadOnly();
        protected GridData[] currentPlays { get; set; }
        public GridData[] CurrentPlays => currentPlays;
        public int InitialPlays { get; protected set; }

        public int CurrentPlayIndex
        {
            get { return currentPlayIndex; }
            set { currentPlayIndex = value; }
        }

        public ReadOnlyCollection<SymbolType> SymbolsToStick => symbolsToStick.AsReadOnly();
        public bool HasSuperSymbol => superSymbolsOnGrid.Count > 0;

        #endregion

        #region PLAYABLE DIRECTOR CALLBACKS

        /// <summary>
        /// Adds both reveal handlers, which OnDestroy removes. Every slot starts with the wild
        /// jackpot index. The trail pool holds AllSlots.Length - 2 trails, so a grid of 15 slots
        /// gets 13. If one reveal asks for more trails than that, GetNextTrail wraps and reuses the
        /// oldest.
        /// </summary>
        protected override void Start()
        {
            OnRevealSymbolsInStartedEvent += OnRevealInStart;
            OnRevealFinishedEvent += FinishReveal;

            fadeController.CacheComponents<AbstractGridSlot>(Slots, true);
            foreach (var slot in allSlots)
            {
                slot.SetJackpotIndex(SymbolType.wild);
            }

            trailsPool = new List<Transform>();
            for (int i = 0; i < AllSlots.Length - 2; i++)
            {
                trailsPool.Add(Instantiate(redEggTrailPrefab, redEggTrailParent));
            }

            cabinetLightController = Singleton<AbstractGameLayout>.InstanceAs<GameLayout>().cabinetLightController;
        }


        /// <summary>
        /// Removes the same handlers Start added, so a destroyed grid no longer reacts to reveal
        /// events.
        /// </summary>
        private void OnDestroy()
        {
            OnRevealSymbolsInStartedEvent -= OnRevealInStart;
            OnRevealFinishedEvent -= FinishReveal;
        }

        #endregion


        #region RevealMethods

        /// <summary>
        /// Event handlers cannot yield, so the timed post-reveal sequence runs as a coroutine.
        /// </summary>
        private void FinishReveal()
        {
            StartCoroutine(OnRevealFinished());
        }

        /// <summary>
        /// First, every slot whose data symbol is a sticky type and is not yet in stickySlots is
        /// unfaded and added to it. Each newly stuck slot resets the play counter. Slots added in
        /// this loop are skipped on later plays because of the Contains check.
        /// </summary>
        private IEnumerator OnRevealFinished()
        {
            var currentFreeplay = bonusController.FreeplaysData.plays[currentPlayIndex];

            for (int i = 0; i < currentFreeplay.symbols.Length; i++)
            {
                var type = currentFreeplay.symbols[i];
                var slot = allSlots[i];
                if (symbolsToStick.Contains(type) && !stickySlots.Contains(slot))
                {
                    fadeController.UnFadeTargetObject(slot.transform, false);

                    stickySlots.Add(slot);
                    bonusController.ResetPlaysCounts();
                }
            }


            //Red Egg Scenario

            if (bonusController.HasRedEgg)
            {
                // Trails start and end at z = 5, so they run at a fixed depth regardless of the
                // slots' own z.
                var redEgg = allSlots[bonusController.RedEggIndex];
                var startPos = redEgg.transform.position;
                startPos.z = 5;
                fadeController.UnFadeTargetObject(redEgg.transform, false);
                redEgg.TriggerAnimation();
                bonusController.ResetPlaysCounts();
                // Trails fly one after another, each waiting trailSpeed. With three multiplier
                // slots and trailSpeed 0.75 this takes 2.25 s before the extra 1 s hold.
                for (int slotIndex = 0; slotIndex < allSlots.Length; slotIndex++)
                {
                    var slot = allSlots[slotIndex];
                    if (slot.Symbol == SymbolType.VALUE_MULTIPLIER)
                    {
                        var prize = slot.GetCurrentPrize();
                        var targetPos = slot.transform.position;
                        targetPos.z = 5;
                        var trail = GetNextTrail();

                        trail.gameObject.SetActive(false);
                        trail.transform.position = startPos;
                        trail.gameObject.SetActive(true);
                        trail.DOMove(targetPos, trailSpeed);
                        yield return YieldInstructionUtility.RequestWaitForSeconds(trailSpeed);
                        // Only the displayed text is doubled here; the prize read from the slot is
                        // not written back elsewhere.
                        slot.SetPrizeText(prize * 2);

                        // A slot that shows a value multiplier but is a different symbol in this
                        // play's data is switched to the data symbol one frame after its doubled
                        // text appeared, with the text cleared.
                        if (currentFreeplay.symbols[slotIndex] != SymbolType.VALUE_MULTIPLIER)
                        {
                            yield return null;
                            slot.SetPrizeText(0);
                            slot.SetSymbol(currentFreeplay.symbols[slotIndex]);
                        }
                    }
                    else if (slot.Symbol == SymbolType.RED_MULTIPLIER || slot.Symbol == SymbolType.BLUE_MULTIPLIER)
                    {
                        var targetPos = slot.transform.position;
                        targetPos.z = 5;
                        var trail = GetNextTrail();
                        trail.gameObject.SetActive(false);
                        trail.transform.position = startPos;
                        trail.gameObject.SetActive(true);
                        trail.DOMove(targetPos, trailSpeed);
                        yield return YieldInstructionUtility.RequestWaitForSeconds(trailSpeed);


                        // Red and blue multipliers get a trail with no prize change, and are
                        // switched to the data symbol in the same way if the data disagrees.
                        if (currentFreeplay.symbols[slotIndex] != SymbolType.RED_MULTIPLIER &&
                            currentFreeplay.symbols[slotIndex] != SymbolType.BLUE_MULTIPLIER)
                        {
                            yield return null;
                            slot.SetPrizeText(0);
                            slot.SetSymbol(currentFreeplay.symbols[slotIndex]);
                        }
                    }
                }

                yield return new WaitForSeconds(1.0f);
                fadeController.FadeTargetObject(redEgg.transform, false);
                IsSpinning = false;
            }
            else
            {
                yield return YieldInstructionUtility.RequestWaitForSeconds(.5f);


                // Without a red egg, jackpot indices come straight from this play's data. Red,
                // blue and golden multipliers clear their prize text, red-silver keeps it, and
                // every other symbol falls back to wild.
                for (int slotIndex = 0; slotIndex < allSlots.Length; slotIndex++)
                {
                    var slot = allSlots[slotIndex];
                    var type = bonusController.FreeplaysData.plays[currentPlayIndex].symbols[slotIndex];
                    switch (type)
                    {
                        case SymbolType.RED_MULTIPLIER:
                            slot.SetPrizeText(0);
                            slot.SetJackpotIndex(type);
                            break;
                        case SymbolType.BLUE_MULTIPLIER:
                            slot.SetPrizeText(0);
                            slot.SetJackpotIndex(type);
                            break;
                        case SymbolType.GOLDEN_MULTIPLIER:
                            slot.SetPrizeText(0);
                            slot.SetJackpotIndex(type);
                            break;
                        case SymbolType.RED_SILVER_MULTIPLIER:
                            slot.SetJackpotIndex(type);
                            break;
                        default:
                            slot.SetJackpotIndex(SymbolType.wild);
                            break;
                    }
                }

                // The anticipation sound plays on about half of the reveals that end without a red
                // egg.
                if (UnityEngine.Random.value > .5f)
                {
                    reddEggAnticipationCustomAudioClip.Play();
                }

                IsSpinning = false;
            }
        }

        /// <summary>
        /// Runs the red-egg sequence for redEggIdx. It raises OnRedEggLanded, waits for the basket
        /// win animation plus one trail flight, and turns the slot into a sticky red egg before
        /// resetting the play counter. It then walks every other slot, and it finally fades the egg
        /// back and sets redEggIdx to -1.
        /// </summary>
        private IEnumerator PotraitFeature()
        {
            var redEggSlot = allSlots[redEggIdx];
            OnRedEggLanded?.Invoke();

            yield return YieldInstructionUtility.RequestWaitForSeconds(1f);

            var anim = basketWinAnim[redEggIdx];
            redEggZapCustomAudioClip.Play();
            yield return YieldInstructionUtility.RequestWaitForSeconds(anim.Animation.Duration);
            yield return YieldInstructionUtility.RequestWaitForSeconds(trailSpeed);
            redEggSlot.SetSpecialSlot(0, false);
            stickySlots.Add(redEggSlot);
            fadeController.UnFadeTargetObject(redEggSlot.transform, false);
            redEggWinCustomAudioClip.Play();
            redEggSlot.SetSymbol(SymbolType.RED_EGG);
            redEggSlot.TriggerAnimation();
            yield return YieldInstructionUtility.RequestWaitForSeconds(1.5f);
            bonusController.ResetPlaysCounts();

            // For every slot except the red egg, a sticky slot whose shown symbol differs from the
            // play data is first corrected to the data symbol. Its jackpot index follows the same
            // multiplier-or-wild rule as OnRevealFinished.
            for (int slotIndex = 0; slotIndex < allSlots.Length; slotIndex++)
            {
                var slot = allSlots[slotIndex];

                if (slot.Symbol != SymbolType.RED_EGG)
                {
                    var startPos = redEggSlot.transform.position;
                    startPos.z = 5;

                    var targetPos = slot.transform.position;
                    targetPos.z = 5;

                    var expectedSymbolType = bonusController.FreeplaysData.plays[currentPlayIndex]
                        .symbols[slotIndex];
                    if (symbolsToStick.Contains(slot.Symbol) && slot.Symbol != expectedSymbolType)
                    {
                        if (expectedSymbolType is SymbolType.RED_MULTIPLIER or SymbolType.BLUE_MULTIPLIER
                            or SymbolType.GOLDEN_MULTIPLIER or SymbolType.RED_SILVER_MULTIPLIER)
                            slot.SetJackpotIndex(expectedSymbolType);
                        else
                            slot.SetJackpotIndex(SymbolType.wild);

                        slot.SetSymbol(expectedSymbolType);
                        slot.ShowEggSpine(true);
                        slot.SetSpecialSlot(0, false);
                    }

                    // Only AnimData entries whose Type matches the slot and that have a Win
                    // animation assigned play the win animation and send a trail. Each match waits
                    // trailSpeed, so the slots are handled one at a time.
                    foreach (var egg in AnimData)
                    {
                        if (egg.Type == slot.Symbol && egg.Win)
                        {
                            goldenEggWinCustomAudioClip.Play();
                            if (egg.Win)
                            {
                                slot.PlayEggAnimation(egg.Win);
                            }

                            var trail = GetNextTrail();
                            trail.gameObject.SetActive(false);
                            trail.transform.position = startPos;
                            trail.gameObject.SetActive(true);
                            trail.DOMove(targetPos, trailSpeed);
                            yield return YieldInstructionUtility.RequestWaitForSeconds(trailSpeed);
                        }
                    }


                    // Value multipliers show twice their prize-table value for this play. For
                    // example, slotIndex 7 reads prizes[currentPlayIndex][2][1], and a value of 50
                    // is shown as 100, followed by a 0.5 s pause per slot.
                    if (slot.Symbol == SymbolType.VALUE_MULTIPLIER)
                    {
                        var column = slotIndex % 5;
                        var row = Mathf.FloorToInt(slotIndex / 5f);

                        var value = bonusController.FreeplaysData.prizes[currentPlayIndex][column][row];
                        slot.SetPrizeText(value * 2);
                        Debug.Log($"SP2704 {slot} {value}");
                        yield return YieldInstructionUtility.RequestWaitForSeconds(.5f);
                    }
                }
            }

            fadeController.FadeTargetObject(redEggSlot.transform, false);
            redEggSlot.ResetSlotReveal();
            yield return YieldInstructionUtility.RequestWaitForSeconds(.5f);
            redEggIdx = -1;
        }

        /// <summary>
        /// Advances before returning and wraps to 0 past the end. With a pool of 13, the indices go
        /// …11, 12, 0, 1…
        /// </summary>
        private Transform GetNextTrail()
        {
            trailIndex++;
            if (trailIndex >= trailsPool.Count)
            {
                trailIndex = 0;
            }

            return trailsPool[trailIndex];
        }

        /// <summary>
        /// Newly landed sticky symbols are unfaded and shown as special slots at the start of the
        /// reveal. A value multiplier carries its prize from the table at column i % 5 and row i /
        /// 5; others show 0. They are not added to stickySlots here, so OnRevealFinished still sees
        /// them as new.
        /// </summary>
        private void OnRevealInStart()
        {
            var currentFreeplay = bonusController.FreeplaysData.plays[currentPlayIndex];
            for (int i = 0; i < currentFreeplay.symbols.Length; i++)
            {
                var type = currentFreeplay.symbols[i];
                var slot = allSlots[i];
                if (symbolsToStick.Contains(type) && !stickySlots.Contains(slot))
                {
                    if (type == SymbolType.VALUE_MULTIPLIER)
                    {
                        var column = i % 5;
                        var row = Mathf.FloorToInt(i / 5f);

                        var prize = bonusController.FreeplaysData.prizes[currentPlayIndex][column][row];

                        slot.SetSpecialSlot(prize, false);
                    }
                    else
                    {
                        slot.SetSpecialSlot(0, false);
                    }

                    fadeController.UnFadeTargetObject(slot.transform, false);
                }
            }
        }

        /// <summary>
        /// Every entry of slots is cast to WFD_TreasureGridSlot, so each one must be that type for
        /// these flag resets to run.
        /// </summary>
        public void ResetSymbols()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                var slot = slots[i] as WFD_TreasureGridSlot;
                slot.ClearWildSymbol();
                slot.ShouldStayOnGrid = false;
                slot.ShouldAppear = false;
                slot.SuperSymbol = false;
            }
        }

        /// <summary>
        /// Clears slot flags before the base Setup runs, then empties stickySlots and rewinds the
        /// trail pool so a new round starts with nothing locked.
        /// </summary>
        public void Configure()
        {
            ResetSymbols();
            Setup();
            stickySlots.Clear();
            trailIndex = -1;
        }

        /// <summary>
        /// Sets the grid to play 0 without animation. Every slot is reset, given its symbol and
        /// faded. Sticky symbols are then unfaded, added to stickySlots and shown as special slots.
        /// A prize is shown only when it is above 0 and the symbol is not a jackpot symbol.
        /// stickySlots is only appended to here, and Configure is what empties it.
        /// </summary>
        public void SetGridEqualToFirstSpin(WFD_FreeplaysData data)
        {
            var dataPlay = data.plays[0];

            for (int i = 0; i < allSlots.Length; i++)
            {
                var slot = allSlots[i];
                var symbol = dataPlay.symbols[i];
                slot.ShowEggSpine(false);
                slot.ResetSlotReveal();
                slot.SetSymbol(symbol);
                slot.SetPrizeText(0);
                fadeController.FadeTargetObject(allSlots[i].transform, false);
                if (!SymbolsToStick.Contains(symbol)) continue;
                slot.SetSymbol(symbol);
                slot.SetSpecialSlot(0, false);
                var column = i % 5;
                var row = Mathf.FloorToInt(i / 5f);
                if (data.prizes[0][column][row] > 0 && !jackpotSymbols.Contains(symbol))
                {
                    slot.SetSpecialSlot(data.prizes[0][column][row], false);
                }

                fadeController.UnFadeTargetObject(slot.transform, false);
                stickySlots.Add(slot);
            }
        }

        /// <summary>
        /// Sets the grid to the final play without animation. It does not add to stickySlots.
        /// </summary>
        public void SetGridToLastSpin(WFD_FreeplaysData data)
        {
            var dataPlay = data.plays[data.PlaysCount - 1];

            for (int i = 0; i < allSlots.Length; i++)
            {
                var slot = allSlots[i];
                var symbol = dataPlay.symbols[i];
                slot.ShowEggSpine(false);
                slot.ResetSlotReveal();
                slot.SetSymbol(symbol);
                var column = i % 5;
                var row = Mathf.FloorToInt(i / 5f);
                fadeController.FadeTargetObject(allSlots[i].transform, false);
                if (!symbolsToStick.Contains(symbol)) continue;
                slot.SetSpecialSlot(0, false);
                // Every play's prize table is checked at this cell. Each positive, non-jackpot
                // value overwrites the last, so the latest play with a prize there decides what is
                // shown.
                foreach (var prizes in data.prizes)
                {
                    if (prizes[column][row] > 0 && !jackpotSymbols.Contains(symbol))
                    {
                        slot.SetSpecialSlot(prizes[column][row], false);
                    }
                }

                fadeController.UnFadeTargetObject(slot.transform, false);
            }
        }


        /// <summary>
        /// The state is reset and RevealStep's coroutines are stopped before each slot's reveal is
        /// cancelled, so no running step can change a slot after it has been cancelled.
        /// </summary>
        public void CancelReveal()
        {
            currentState = GridState.None;
            RevealStep.StopAllCoroutines();


            for (int i = 0; i < slots.Count; i++)
            {
                RevealStep.CancelReveal(slots[i], i);
            }
        }

        protected override IEnumerator Reveal_Routine()
        {
            return base.Reveal_Routine();
        }

        #endregion

        /// <summary>
        /// True only when every slot is in stickySlots; an empty allSlots also returns true. Each
        /// check is a linear List.Contains.
        /// </summary>
        public bool CheckIsGridFilled()
        {
            for (int i = 0; i < allSlots.Length; i++)
            {
                if (!stickySlots.Contains(allSlots[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Picks uniformly from possibleSymbols, since Random.Range with ints excludes the upper
        /// bound; an empty array makes the index invalid.
        /// </summary>
        public SymbolType GetRandomPossibleSymbol()
        {
            return possibleSymbols[UnityEngine.Random.Range(0, possibleSymbols.Length)];
        }

        /// <summary>
        /// Per-symbol egg animations. PotraitFeature matches Type against a slot's symbol and uses
        /// Win to decide whether that slot animates and gets a trail.
        /// </summary>
        [Serializable]
        public struct EggAnimationsData
        {
            public SymbolType Type;
            public AnimationReferenceAsset Idle;
            public AnimationReferenceAsset Win;
        }

        [SerializeField] private EggAnimationsData[] AnimData;
    }
}

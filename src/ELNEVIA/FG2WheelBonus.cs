/*
 * Runs a wheel bonus that spins to the prize on the current ticket. Setup reads the first
 * freeplay's data and must run before MainRoutine or Skip, because it sets the segments, the
 * target index, the total win and the MAJOR and GRAND prizes they use. MainRoutineInternal fills
 * the pot and plays a coin shower before the base routine. The transition in hides base-game
 * objects and slides the win meters on screen. MainRoutine spins the wheel on fixed waits, shows
 * the prize popup, restores the base game and starts EndRoutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DG.Tweening;
using TMPro;
using _Core._Scripts.Utility;
using UnityEngine;
using UnityEngine.Video;
using core.models;
using SlotsGame.SharedResources;

namespace ELNEVIA
{
    public class FG2WheelBonus : ELNEVIA_BonusBase
    {
        #region Inspector

        [SerializeField] private GameObject bonusParent;
        
        [Header("Hack")] [SerializeField] private int m_LockPlayIndex = 2;
        /// <summary>
        /// Each entry pairs an object with on-screen and off-screen positions. Only the Y
        /// coordinate is tweened.
        /// </summary>
        [SerializeField] private List<TweenerDataTypeTransform> m_WinMeters = new List<TweenerDataTypeTransform>();
       
        [Header("UI")] [SerializeField] private TextMeshProUGUI winText;
        
        [SerializeField] private ELNEVIA_PopupAwardsExtendedPlays m_AwardsPopup;
        [SerializeField] public LuckyWheel m_LuckyWheel;
        
        [Header("SFX")] [SerializeField] private CustomAudioClip m_TransitionIntroSfx;
        [SerializeField] private CustomAudioClip m_TransitionOutroSfx;
        /// <summary>
        /// Segment index the wheel stops on. -1 means no symbol matched the prize.
        /// </summary>
        private int index = -1;

        [Header("Welcome Popup")] [SerializeField]
        private Spine.Unity.SkeletonAnimation welcomePopup;
        
        [Header("Spine")]
        [SerializeField] private GameObject m_BackgroundFade;
        [SerializeField] private Spine.Unity.SkeletonAnimation m_PopupSkeleton;
        [SerializeField] private Spine.Unity.AnimationReferenceAsset m_PopupIntro;
        [SerializeField] private Spine.Unity.AnimationReferenceAsset m_PopupLoop;
        [SerializeField] private Spine.Unity.AnimationReferenceAsset m_PopupOutro;
        [SerializeField] private TMP_Text prizeText;

        [SerializeField] private GameObject[] baseGameObjs;
        [SerializeField] private List<SymbolType> jackpotSymbols;
        [SerializeField] private List<TextMeshPro> jackpotTexts;

        [Header("Wheel Symbol Sprites")]
        [SerializeField] private List<SpriteRenderer> wheelSymbol;

        [Header("Timing Configuration")]
        [SerializeField]  private float wheelOutroWait;
        [SerializeField] private float wheelIntroWait;

        [SerializeField] private CustomAudioClip m_WheelSpinCustomAudioClip;

        [SerializeField] private ELNEVIA_CollectorVisualController potVisualController;
        [SerializeField] private Vector3 coinShowerPosition;
        [SerializeField] private ParticleSystem baseCoinShowerPFX;
        
        /// <summary>
        /// Read-only view, so callers cannot change the list.
        /// </summary>
        public ReadOnlyCollection<SymbolType> JackpotSymbols => jackpotSymbols.AsReadOnly();

        #endregion

        /// <summary>
        /// The wait object is static and reused; it gives 2.5 seconds for the pot fill before the
        /// base routine.
        /// </summary>
        private static readonly WaitForSeconds BasePotFillDelay = new WaitForSeconds(2.5f);
        private ELNEVIA_FreeplaysData m_FreeplaysData;
        private readonly WaitForSeconds m_InitialWait = new WaitForSeconds(2);
        private readonly bool initialized= false;
        private int m_TotalWin;
        public float beforeFeatureStarts = 0.5f;
        public TextMeshPro congratulationText;
        #region Unity Methods

        protected override void Start()
        {
            base.Start();

            // These handlers turn bonus rendering on and off when the base class raises the
            // transition points.
            OnBonusTransitionInPointReachEvent += OnBonusTransitionInPointReach;
            OnBonusTransitionOutPointReachEvent += OnBonusTransitionOutPointReach;
        }

        #endregion

        #region Overrides

        private readonly List<Vector3> symbolPosition = new List<Vector3>();
        private const float c_THREE_FORTH_MULTIPLIER = 3 / 4f;
        private const float c_ONE_FORTH_MULTIPLIER = 1 / 4f;
        private const int c_WHEEL_HIGHLIGHT_DURATION = 5;
        private const float c_BUFFER_TIME = 1f;
        private const float c_VIDEO_TIME_FOR_SMOOTHNESS = 0.1f;
        private int majorValue;
        private int grandValue;
        private readonly int currentFreeplayIndex;
        public override void Setup()
        {
            base.Setup();
            // Cast with as, so another data type leaves this null; Skip reads it.
            m_FreeplaysData = m_GridData.freeplaysData as ELNEVIA_FreeplaysData;
            // The ticket must have at least one freeplay with at least one prize. The first prize
            // is the total win.
            m_TotalWin = m_GridData.currentTicket.play.freeplays[0].play.prizes[0].prize;
            (m_EndPopup as FG2PopupValueBase).SetValue(prize);
            SetTotalWin(0);
            // The first symbol row of the first freeplay fills the wheel segments.
            m_LuckyWheel.AssignSegment(m_GridData.currentTicket.play.freeplays[0].play.symbols[0]);
            TicketPrizeModel[] prizes = m_GridData.currentTicket.play.freeplays[0].play.prizes;
            CalculateIndex();
            // -1 marks a kind that is absent from the prizes. If a kind appears more than once,
            // the last matching prize wins.
            majorValue = -1; grandValue = -1;
            foreach (TicketPrizeModel p in prizes)
                if (p.kind == "MAJOR")
                    majorValue = p.prize;
                else if (p.kind == "GRAND")
                    grandValue = p.prize;

            bonusParent.SetActive(true);
            // The meters start off screen and slide in during the transition in.
            m_WinMeters.ForEach(x => x.Obj.transform.localPosition = x.OffScreenPos);
            // jackpotTexts runs parallel to jackpotSymbols and needs at least as many entries. A
            // symbol with no paytable entry leaves its label unchanged.
            for (int i = 0; i<jackpotSymbols.Count; i++)
            {
                PaytableElement paytableElement = AbstractGameController.Instance.ServerData.GetCurrentPaytable().GetPaytableElement(jackpotSymbols[i]);
                if (paytableElement != null)
                    jackpotTexts[i].text = PulltabsUtility.FormatCash(paytableElement.prize);
            }
                
        }

        /// <summary>
        /// Finds the segment that matches the first prize. A CASH_WIN is matched by its amount as
        /// text, and any other kind is matched by its kind name. Example: symbols ["100", "500",
        /// "MAJOR"] with a CASH_WIN of 500 give index 1, and a MAJOR prize gives index 2. The first
        /// match wins.
        /// </summary>
        private void CalculateIndex()
        {
            string[] symbols = m_GridData.currentTicket.play.freeplays[0].play.symbols[0];
            TicketPrizeModel prizeModel= m_GridData.currentTicket.play.freeplays[0].play.prizes[0];
            string kind= prizeModel.kind;
            string prize= prizeModel.prize.ToString();
            index = -1;
            if (kind == "CASH_WIN")
            {
                for (int i = 0; i < symbols.Length; i++)
                {
                    if (symbols[i] == prize)
                    {
                        index = i;
                        return;
                    }
                }
            }

            else
            {
                for (int i = 0; i < symbols.Length; i++)
                {
                    if (symbols[i] == kind)
                    {

                        index = i;
                        return;
                    }
                }
            }
        }

       

        protected override IEnumerator MainRoutineInternal()
        {
            // The pot fill and the coin shower start together, and the coroutine then waits out
            // BasePotFillDelay.
            potVisualController.FillChest();

            baseCoinShowerPFX.transform.localPosition = coinShowerPosition;
            baseCoinShowerPFX.Play();

            yield return BasePotFillDelay;
            
            yield return base.MainRoutineInternal();
        }

        /// <summary>
        /// With true, the meters snap off screen and then rise to their on-screen Y over one
        /// second, and the base objects are hidden. With false, the meters slide back off. The
        /// routine yields one frame and the tweens go on by themselves.
        /// </summary>
        private IEnumerator EmptyAreaAboveGrid(bool empty)
        {
            if (empty)
            {
                m_WinMeters.ForEach(x => x.Obj.transform.localPosition = x.OffScreenPos);
                m_WinMeters.ForEach(x => x.Obj.DOLocalMoveY(x.OnScreenPos.y, 1f));

                foreach (GameObject go in baseGameObjs)
                    go.SetActive(false);
            }
            else
            {
                m_WinMeters.ForEach(x => x.Obj.DOLocalMoveY(x.OffScreenPos.y, 1f));
            }
            yield return null;
        }

        void AssignPosition(int index, Vector3 position)
        {
            wheelSymbol[index].transform.position = position;
            
        }

        protected override IEnumerator MainRoutine()
        {
           
            // The segments are assigned again before the intro, using the same symbol row as
            // Setup.
            m_LuckyWheel.AssignSegment(m_GridData.currentTicket.play.freeplays[0].play.symbols[0]);
            m_LuckyWheel.WheelIntroAnimation();
            yield return new WaitForSeconds(1f);
            m_SkipButton.enabled = true;

            m_WheelSpinCustomAudioClip?.Play();

            // Recomputes the index when it is still unmatched, for example after Skip or
            // TransitionOut.
            if (index == -1)
                CalculateIndex();
            m_LuckyWheel.SpinWheel(index);
            // 4 is Wheel Spin timing
            yield return new WaitForSeconds(4);
            m_LuckyWheel.WheelOutroAnimation();
            yield return new WaitForSeconds(0.64f);
            
            m_BackgroundFade.SetActive(false);

            bonusMainCoroutine = null;
            m_PopupSkeleton.state.SetAnimation(0, m_PopupIntro.Animation, false);
            // A total equal to the MAJOR or GRAND prize is shown as one tenth of it; for example,
            // 5000 shows as 500. Any other total is shown as it is.
            if (m_TotalWin == majorValue)
            {
                SetTotalWin(m_TotalWin / 10);
                prizeText.text = PulltabsUtility.FormatCash(m_TotalWin / 10);
            }
            else if (m_TotalWin == grandValue)
            {
                prizeText.text = PulltabsUtility.FormatCash(m_TotalWin / 10);
                SetTotalWin(m_TotalWin / 10);
            }
            else
            {
                SetTotalWin(m_TotalWin);
                prizeText.text = PulltabsUtility.FormatCash(m_TotalWin);
            }

            congratulationText.text = "<size=25>FELICIDADES! </size>\n USTED GAN";
            // Waits until the intro track entry on track 0 completes.
            yield return new Spine.Unity.WaitForSpineAnimationComplete(m_PopupSkeleton.AnimationState.GetCurrent(0));

            m_PopupSkeleton.state.SetAnimation(0, m_PopupLoop, true);
            // The loop plays for one length of its animation, then the outro plays and the code
            // waits for its length.
            yield  return WaitForSecondsCustom.Get(m_PopupLoop.Animation.Duration);
            m_PopupSkeleton.state.SetAnimation(0, m_PopupOutro, false);
            yield return WaitForSecondsCustom.Get(m_PopupOutro.Animation.Duration);
            
            // The popup state and the texts are cleared so the next bonus starts empty.
            m_PopupSkeleton.ClearState();
            congratulationText.text = string.Empty;
            prizeText.text = string.Empty;
            // The meters slide off while the base objects come back. EndRoutine then runs as a
            // separate coroutine.
            StartCoroutine(EmptyAreaAboveGrid(false));
            foreach (GameObject go in baseGameObjs)
                go.SetActive(true);

            bonusParent.SetActive(false);
            
            potVisualController.ResetChest();

            StartCoroutine(EndRoutine());
        }

        private void CombineWheelSymbol()
        {
            foreach (SpriteRenderer spriteRenderer in wheelSymbol)
            {
                spriteRenderer.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides each wheel symbol and puts it back at its parent's origin.
        /// </summary>
        private void ResetWheelSymbol()
        {
            foreach (SpriteRenderer sprite in wheelSymbol)
            {
                Component spriteComponent = sprite;
                spriteComponent.gameObject.SetActive(false);
                spriteComponent.transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Sets the clip and the looping flag on the player, then starts playback.
        /// </summary>
        private static void PlayVideoAnimation(VideoPlayer videoPlayer, VideoClip clip, bool isLoop = false)
        {
            videoPlayer.clip = clip;
            videoPlayer.isLooping = isLoop;
            videoPlayer.Play();
        }

        protected override IEnumerator TransitionInRoutineInternal()
        {
            // The meters start sliding without waiting. Raising the transition-in point turns
            // bonus rendering on through the Start subscription.
            StartCoroutine(EmptyAreaAboveGrid(true));
            InvokeOnBonusTransitionInPointReach();
            welcomePopup.gameObject.SetActive(false);

            m_BackgroundFade.SetActive(true);
            // The skip button stays disabled through the transition, and the popup texts are
            // cleared.
            m_SkipButton.Disabled = true;
            prizeText.text = string.Empty;
            congratulationText.text = string.Empty;
            
            yield return null;   
        }

        protected override IEnumerator TransitionOutRoutineInternal()
        {
            // Raising this point turns bonus rendering off. The wheel is then reset and the win
            // label cleared.
            InvokeOnBonusTransitionOutPointReach();
            m_LuckyWheel.ResetWheel();
            m_SkipButton.Disabled = true;
            SetTotalWin(0);
            // The transition out lasts while the end popup is open.
            yield return m_EndPopup.WaitWhileOpen;
        }

        private void OnBonusTransitionInPointReach(ELNEVIA_BonusBase bonus)
        {
            SetBonusRendering(true);
        }

        private void OnBonusTransitionOutPointReach(ELNEVIA_BonusBase bonus)
        {
            SetBonusRendering(false);
        }

        protected override void Skip()
        {
            // Jumps the wheel to the target index, closes the welcome popup, shows the grid's
            // total prize and asks for a game recall tagged "Skip".
            base.Skip();
            m_LuckyWheel.SkipWheel(index);
            m_WelcomePopup.Close();
            SetTotalWin(m_GridData.totalPrize);
            int totalPlays = m_FreeplaysData.PlaysCount;
            AbstractGameController.Instance.TakeGameRecall("Skip");
        }

        #endregion Overrides
        /// <summary>
        /// A total below 1 blanks the label; any other total is shown formatted as cash.
        /// </summary>
        private void SetTotalWin(int Totalwin)
        {
            if (Totalwin < 1)
            {
                winText.text = string.Empty;
                return;
            }
            

            winText.text = PulltabsUtility.FormatCash(Totalwin);
        }
    }
}

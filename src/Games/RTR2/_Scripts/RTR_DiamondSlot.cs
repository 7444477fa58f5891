/*
 * Runs one grid cell of a diamond bonus, combining a Spine diamond whose tier can upgrade, a prize
 * label and a fly-to-total collect effect. SetSymbolID maps a symbol ID from p10 to p16 to a
 * queued animation ID from "0" to "6". SetDiamondSprite then plays the "{current}_to_{next}_big"
 * transition or, if nothing changed, the current idle loop. Reset returns the cell to a hidden
 * gray diamond and clears stickiness, the reveal block, the queued animation and the Spine state
 * before reuse.
 */
using System.Collections;
using _Core._Scripts.Utility;
using DG.Tweening;
using Spine.Unity;
using TMPro;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_DiamondSlot : AbstractGridSlot
    {
        /// <summary>
        /// RestDurationToFinishAnimation is also how long the collected prize label takes to shrink
        /// to zero in CollectPrizeRoutine.
        /// </summary>
        public const float RestDurationToFinishAnimation = 0.4f;
        public const float RestDurationToFinishAnimationDelay = 0.3f;

        /// <summary>
        /// collectScaleDuration is what CollectPrizeRoutineDuration reports; collectDelayDuration
        /// is the zero wait inside CollectPrizeRoutine before its scale tweens start.
        /// </summary>
        private const float collectScaleDuration = 0.5f;
        private const float collectDelayDuration = 0f;

        [Tooltip("Prize of firelink symbol")]
        [SerializeField] TMP_Text prizeValueText;

        [SerializeField] SkeletonAnimation m_DiamondSpine;
        /// <summary>
        /// Set by BlockReveal through SetFirelinkSymbol and cleared only by Reset.
        /// </summary>
        public bool blockedRevealSlot { get; private set; }
        /// <summary>
        /// Value shown by the flying label in CollectPrizeRoutine; set only by the one-argument
        /// SetPrizeValue.
        /// </summary>
        public float currentPriceValue { get; private set; }

        private bool isSticky;

        /// <summary>
        /// currentAnimID is the tier the Spine diamond shows. nextAnimID is the tier queued by
        /// SetSymbolID and is empty once SetDiamondSprite has played a transition. These IDs run
        /// from "0" (gray) to "6" and form Spine animation names such as "2_idle_big".
        /// </summary>
        private string currentAnimID = "0";
        private string nextAnimID = string.Empty;
        public string symbolID;
        /// <summary>
        /// Target scale for a gray diamond at rest; the other tiers scale to full size.
        /// </summary>
        private readonly Vector2 m_DiamondSmallSize = new Vector2(0.4f, 0.4f);

        private const string GrayDiamondAnimID = "0";
        private const string MiniDiamondAnimID = "1";
        private const string MinorDiamondAnimID = "2";
        private const string MajorDiamondAnimID = "3";
        private const string MegaDiamondAnimID = "4";
        private const string UltraDiamondAnimID = "5";
        private const string MotherLodeDiamondAnimID = "6";
        private enum ScaleType
        {
            SMALL,
            LARGE
        }

        /// <summary>
        /// Killed before each new scale is set, so an older tween does not keep overwriting
        /// localScale.
        /// </summary>
        private Tweener m_ScaleTweener;

        /// <summary>
        /// Hides the cell: Spine tracks are emptied, bones return to setup pose and the diamond
        /// scale goes to zero. The closing SetSymbolID(p10) leaves nextAnimID at "0", equal to
        /// currentAnimID, so the next SetDiamondSprite takes the idle branch and shrinks the gray
        /// diamond to 0.4.
        /// </summary>
        public void Reset()
        {
            prizeValueText.transform.localScale = Vector3.one;

            prizeValueText.gameObject.SetActive(false);
            slotSymbol.transform.localPosition = Vector3.zero;
            blockedRevealSlot = false;

            isSticky = false;
            currentAnimID = GrayDiamondAnimID;
            nextAnimID = string.Empty;

            m_DiamondSpine.state.SetEmptyAnimations(0);
            m_DiamondSpine.skeleton.SetBonesToSetupPose();

            // Killing first keeps a running scale tween from growing the diamond back after it is
            // zeroed.
            m_ScaleTweener?.Kill();
            m_DiamondSpine.transform.localScale = Vector2.zero;

            SetSymbolID(DIAMOND_SYMBOL_ID.p10.ToString());
        }

        public float CollectPrizeRoutineDuration
        {
            get
            {
                return collectScaleDuration;
            }
        }

        /// <summary>
        /// Hides this slot's label, gives a shared screen-space label currentPriceValue, and starts
        /// it at the slot label's screen position. It then eases the shared label to destination
        /// over 0.8 s with QuadEaseOut in a separate coroutine. The routine returns right after
        /// starting the two scale tweens, without waiting for the move.
        /// </summary>
        public IEnumerator CollectPrizeRoutine(
            Vector3 destination, TextMeshProUGUI dynamicTextToAnimate, Camera camera
        )
        {
            prizeValueText.gameObject.SetActive(false);

            dynamicTextToAnimate.text = MoneyFormatter.formatWithoutSpace(currentPriceValue);

            // startPos comes from WorldToScreenPoint and is lerped directly toward destination, so
            // destination is expected in the same screen space.
            Vector3 startPos = dynamicTextToAnimate.transform.position = camera.WorldToScreenPoint(prizeValueText.transform.position);

            StartCoroutine(CoroutineUtility.EaseRoutine(
                0.8f,
                QuavoVia.Easing.EaseStyle.QuadEaseOut,
                delegate (float t, float v)
                {
                    dynamicTextToAnimate.transform.position = Vector3.Lerp(startPos, destination, v);
                }
            ));

            yield return WaitForSecondsCustom.Get(collectDelayDuration);

            dynamicTextToAnimate.transform
                .DOScale(0.6f, 0.2f)
                .SetEase(Ease.OutQuad);

            dynamicTextToAnimate.transform
                .DOScale(0f, RestDurationToFinishAnimation)
                .SetEase(Ease.OutQuad);
        }
        /// <summary>
        /// Marks the slot as revealed and tints it white. When skipping, StopAllCoroutines halts
        /// anything this slot started, such as a collect move. The label scale is then put back to
        /// 1 in case a pop was cut off midway, and the label stays hidden.
        /// </summary>
        public void SetFirelinkSymbol(bool isSkip = false)
        {
            BlockReveal();
            SetColor(Color.white);

            if (!isSkip)
            {
                prizeValueText.gameObject.SetActive(true);
            }
            else
            {
                StopAllCoroutines();

                prizeValueText.transform.localScale = Vector3.one;
                prizeValueText.gameObject.SetActive(false);
            }
        }

        public void SetDarkenSymbol()
        {
            SetColor(darkenColor);
        }

        public void SetPrizeValue(int prize)
        {
            currentPriceValue = prize;
        }

        /// <summary>
        /// Only writes the label text; a zero or negative prize hides the label instead and leaves
        /// the old text in place.
        /// </summary>
        public void SetPrizeValue(int prize, bool isGoldenBarrel)
        {
            if (prize <= 0)
            {
                prizeValueText.gameObject.SetActive(false);
                return;
            }

            prizeValueText.text = MoneyFormatter.formatWithoutSpace(prize);
        }

        /// <summary>
        /// Grows the label to 1.25 over 0.5 s and waits for that, then starts the return to 1
        /// without waiting.
        /// </summary>
        private IEnumerator TriggerPrizeText()
        {
            yield return prizeValueText.transform
                .DOScale(1.25f, 0.5f)
                .SetEase(Ease.OutSine)
                .WaitForCompletion();

            prizeValueText.transform
                .DOScale(1f, 0.5f)
                .SetEase(Ease.Linear);
        }

        private void OnAppearBegin()
        {
            if (RTR_Utils.IsFirelinkSymbol(Symbol))
                SetFirelinkSymbol();
        }

        private void BlockReveal()
        {
            blockedRevealSlot = true;
        }
        /// <summary>
        /// Switches to the full-size looping win animation of the current tier and yields until the
        /// Spine track reports completion.
        /// </summary>
        public IEnumerator RotateDiamond()
        {
            DoScale(ScaleType.LARGE);
            m_DiamondSpine.state.SetAnimation(0, $"{currentAnimID}_win_big", true);
            yield return new WaitForSpineAnimationComplete(m_DiamondSpine.state.GetCurrent(0), false);
        }

        private void DoScale(ScaleType scaleType)
        {
            m_ScaleTweener?.Kill();
            m_ScaleTweener = m_DiamondSpine.transform
                .DOScale(
                    scaleType == ScaleType.SMALL ? 
                    m_DiamondSmallSize : Vector2.one,
                    0.5f);
        }

        /// <summary>
        /// Example: with currentAnimID "0" and SetSymbolID("p12") having queued "2", this plays
        /// "0_to_2_big" once at full scale, records "2" as current, clears the queue and, after
        /// completion, loops "2_idle_big". With no change queued, the current idle loop restarts
        /// and a gray diamond shrinks to 0.4.
        /// </summary>
        public IEnumerator SetDiamondSprite()
        {
            if (nextAnimID != string.Empty && currentAnimID != nextAnimID) // Player get higher win
            {
                DoScale(ScaleType.LARGE);
                m_DiamondSpine.state.SetAnimation(0, $"{currentAnimID}_to_{nextAnimID}_big", false);
                currentAnimID = nextAnimID;
                nextAnimID = string.Empty;

                yield return new WaitForSpineAnimationComplete(m_DiamondSpine.state.GetCurrent(0), false);
                m_DiamondSpine.state.SetAnimation(0, $"{currentAnimID}_idle_big", true);
            }
            else
            {
                if (currentAnimID == GrayDiamondAnimID)
                    DoScale(ScaleType.SMALL);

                // Emptying the track with zero mix first lets the idle loop start without mixing
                // from the previous animation.
                m_DiamondSpine.state.SetEmptyAnimation(0, 0);
                m_DiamondSpine.state.SetAnimation(0, $"{currentAnimID}_idle_big", true);
            }
        }
        /// <summary>
        /// Snaps the diamond to full size and loops the win animation of nextAnimID rather than
        /// currentAnimID, so it names a tier only while a SetSymbolID result is still queued.
        /// </summary>
        public void SetFinalSymbol()
        {
            m_ScaleTweener?.Kill();
            m_DiamondSpine.transform.localScale = Vector2.one;

            m_DiamondSpine.state.SetAnimation(0, $"{nextAnimID}_win_big", true);
        }
        public void SetSymbolID(string symbolID)
        {
            this.symbolID = symbolID;
            SetAnimID();
        }
        public string GetDiamondSymbolID()
        {
            return symbolID;
        }

        /// <summary>
        /// Takes an animation ID, not a symbol ID: "0" to "5" play win sounds 1 to 6, while "6" and
        /// any other string play nothing.
        /// </summary>
        public void SetDiamondWinSound(string anim)
        {
            switch (anim)
            {
                case GrayDiamondAnimID:
                    Singleton<SoundManager>.Instance.PlaySingle("DFR2_diamond_win_1");
                    break;
                case MiniDiamondAnimID:
                    Singleton<SoundManager>.Instance.PlaySingle("DFR2_diamond_win_2");
                    break;
                case MinorDiamondAnimID:
                    Singleton<SoundManager>.Instance.PlaySingle("DFR2_diamond_win_3");
                    break;
                case MajorDiamondAnimID:
                    Singleton<SoundManager>.Instance.PlaySingle("DFR2_diamond_win_4");
                    break;
                case MegaDiamondAnimID:
                    Singleton<SoundManager>.Instance.PlaySingle("DFR2_diamond_win_5");
                    break;
                case UltraDiamondAnimID:
                    Singleton<SoundManager>.Instance.PlaySingle("DFR2_diamond_win_6");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// An ID outside p10 to p16 leaves nextAnimID as it was.
        /// </summary>
        private void SetAnimID()
        {
            if (symbolID == DIAMOND_SYMBOL_ID.p10.ToString())
            {
                nextAnimID = GrayDiamondAnimID;
            }
            else if (symbolID == DIAMOND_SYMBOL_ID.p11.ToString())
            {
                nextAnimID = MiniDiamondAnimID;
            }
            else if (symbolID == DIAMOND_SYMBOL_ID.p12.ToString())
            {
                nextAnimID = MinorDiamondAnimID;
            }
            else if (symbolID == DIAMOND_SYMBOL_ID.p13.ToString())
            {
                nextAnimID = MajorDiamondAnimID;
            }
            else if (symbolID == DIAMOND_SYMBOL_ID.p14.ToString())
            {
                nextAnimID = MegaDiamondAnimID;
            }
            else if (symbolID == DIAMOND_SYMBOL_ID.p15.ToString())
            {
                nextAnimID = UltraDiamondAnimID;
            }
            else if (symbolID == DIAMOND_SYMBOL_ID.p16.ToString())
            {
                nextAnimID = MotherLodeDiamondAnimID;
            }
        }
    }
}

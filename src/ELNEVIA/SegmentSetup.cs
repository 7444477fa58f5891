/*
 * Drives one wheel segment's prize label and its highlight animation. LuckyWheel clones this
 * component for each piece, calls SetSegment to store the colour and clear the label, then calls
 * AssignSegmentValue or Setjackpot to write the prize. IntroSelectedSegment starts a timed chain:
 * the intro clip, then a looping clip, then an outro after five loop lengths, and finally the
 * Spine object is hidden. The clips come from the m_SegmentDetailsList entry whose colour matches
 * m_SegmentColor, and the label pulses until the outro restores its cached scale.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using ScriptsSharedByGames.Utils;
using DG.Tweening;
using Spine.Unity;
using System;

namespace ELNEVIA
{
    /// <summary>
    /// Links one segment colour to its intro, loop and outro Spine clips.
    /// </summary>
    [System.Serializable]
    public class SegmentDetails
    {
        public WHEEL_SEGMENT_COLOUR WheelSegmentColour;
        public AnimationReferenceAsset LoopAnim;
        public AnimationReferenceAsset IntroAnim;
        public AnimationReferenceAsset OutroAnim;
    }

    public class SegmentSetup : MonoBehaviour
    {

        [SerializeField] private SkeletonAnimation m_SegmentSpine;
        [SerializeField] private RectTransform m_ChildParent;

        [SerializeField] private TextMeshPro m_LabelTMP;
        [SerializeField] private int m_SegmentPrize;

        [SerializeField] private WHEEL_SEGMENT_COLOUR m_SegmentColor;

        [Space]
        [SerializeField] private List<SegmentDetails> m_SegmentDetailsList;

        private Vector3 m_LabelInitialScale;
        private Tween tween;


        public void SetSegment(WHEEL_SEGMENT_COLOUR segmentColor, int rewardValue)
        {
            // Caches the label's starting scale, which IntroTextWin and ResetLabelTransform
            // restore; this must run before either of them.
            m_LabelInitialScale = m_LabelTMP.transform.localScale;
            m_SegmentColor = segmentColor;
            m_LabelTMP.text = "";
        }

        public void AssignSegmentValue(int rewardValue, ref bool isMini)
        {
            m_SegmentPrize = rewardValue;
            // The prize is formatted as cash, then run through the fancy-string conversion before
            // display.
            m_LabelTMP.text = GenericExtensions.ConvertToFancyString((PulltabsUtility.FormatCash(rewardValue, false)).ToString());
            m_LabelTMP.ForceMeshUpdate();
            // Toggling the label off and on after ForceMeshUpdate makes the new text visible in
            // the same frame.
            m_LabelTMP.gameObject.SetActive(false);
            m_LabelTMP.gameObject.SetActive(true);
        }

        public void Setjackpot(string segmentPrize)
        {
            m_LabelTMP.text = "";
            m_LabelTMP.text = GenericExtensions.ConvertToFancyString(segmentPrize);
            m_LabelTMP.ForceMeshUpdate();
            m_LabelTMP.gameObject.SetActive(false);
            m_LabelTMP.gameObject.SetActive(true);
        }
        public int GetSegmentPrize()
        {
            return m_SegmentPrize;
        }

        public void IntroSelectedSegment()
        {
            // Returns early when the highlight is already showing, so a repeated call does not
            // restart the chain.
            if (m_SegmentSpine.gameObject.activeInHierarchy)
            {
                return;
            }

            m_SegmentSpine.gameObject.SetActive(true);
            SegmentDetails segmentDetail = GetSegmentDetail();

            // If no details match the colour, the Spine object stays active with no clip set.
            if (segmentDetail == null) { return; }

            m_SegmentSpine.ClearState();

            m_SegmentSpine.AnimationState.SetAnimation(0, segmentDetail.IntroAnim.name, false);
            IntroTextWin();
            // Starts the loop clip once the intro clip has finished playing.
            Invoke(nameof(PopupSelectedSegment), segmentDetail.IntroAnim.Animation.Duration);
        }

        public void PopupSelectedSegment()
        {
            SegmentDetails segmentDetail = GetSegmentDetail();

            if (segmentDetail == null) { return; }

            m_SegmentSpine.AnimationState.SetAnimation(0, segmentDetail.LoopAnim.name, true);
            // The loop clip plays for five of its own lengths, then the outro starts.
            Invoke(nameof(OutroSelectedSegment), segmentDetail.LoopAnim.Animation.Duration * 5);
        }

        public void OutroSelectedSegment()
        {
            // Returns early when nothing is showing, which makes it harmless for LuckyWheel to
            // call on a segment that was never highlighted.
            if (!m_SegmentSpine.gameObject.activeInHierarchy)
            {
                return;
            }

            SegmentDetails segmentDetail = GetSegmentDetail();

            if (segmentDetail == null) { return; }

            m_SegmentSpine.AnimationState.SetAnimation(0, segmentDetail.OutroAnim.name, false);
            Invoke(nameof(HideSegment), segmentDetail.OutroAnim.Animation.Duration);
            ResetLabelTransform();
        }

        private void HideSegment()
        {
            m_SegmentSpine.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the first entry with a matching colour, or null when none matches.
        /// </summary>
        private SegmentDetails GetSegmentDetail()
        {
            foreach (SegmentDetails segmentDetails in m_SegmentDetailsList)
            {
                if (segmentDetails.WheelSegmentColour == m_SegmentColor)
                {
                    return segmentDetails;
                }
            }

            return null;
        }

        public RectTransform GetChildParent()
        {
            return m_ChildParent;
        }
        internal void ToggleWheel(bool value)
        {
            m_LabelTMP.text = "";
        }

        public void IntroTextWin()
        {
            m_LabelTMP.sortingOrder = 25;
            // Pulses the label between its cached scale and 1 indefinitely, drawn above the normal
            // order of 20 while the pulse runs.
            tween = m_LabelTMP.transform.DOScale(Vector3.one, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
            m_LabelTMP.transform.localScale = m_LabelInitialScale;
            tween.Play();
        }
        public void ResetLabelTransform()
        {
            tween.Kill();
            m_LabelTMP.sortingOrder = 20;
            m_LabelTMP.transform.localScale = m_LabelInitialScale;
        }
    }
}

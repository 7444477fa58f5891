/*
 * Adds a skip-button toggle, an animated prompt and a play-count label to the base info panel.
 * Showing the prompt only turns its object on. Hiding it fires the "Out" trigger and then turns
 * the object off once that exit state has played. A change to either the current or the total play
 * count rebuilds the label text and raises the change event.
 */
using System.Collections;
using _Core._Scripts.Utility;
using TMPro;
using UnityEngine;

namespace ELNEVIA
{
    public class ELNEVIA_EagleFishingInfoPanel : InfoPanelBase
    {
        [Header("Honey Pot")] [SerializeField] private ImageButton skipButton;

        [SerializeField] private Animator promptAnim;
        [SerializeField] private TextMeshProUGUI playsInfoPanel;
        private int promptOutTriggerID = Animator.StringToHash("Out");

        public void SetSkipButtonState(bool state)
        {
            skipButton.Disabled = !state;
        }

        public void SetActivePrompt(bool state)
        {
            if (state)
            {
                promptAnim.gameObject.SetActive(state);
                // Returning here keeps the "Out" trigger from firing while the prompt is being
                // shown.
                return;
            }

            promptAnim.SetTrigger(promptOutTriggerID);
            StartCoroutine(WaitPromptAnim());
        }

        public override void SetPlay(int currentPlay)
        {
            base.SetPlay(currentPlay);

            UpdatePlays();
        }

        public override void SetTotalPlays(int totalPlays)
        {
            base.SetTotalPlays(totalPlays);

            UpdatePlays();
        }

        protected override void UpdatePlays()
        {
            // The current play is passed as argument {0} and the total as {1} of the draft text.
            var playsText = string.Format(playsDraftText, currentPlay, totalPlays);

            // With no label assigned, the text is skipped, but listeners are still notified below.
            playsInfoPanel?.SetText(playsText);

            InvokeOnPlaysValueChanged(playsText);
        }

        private IEnumerator WaitPromptAnim()
        {
            // Waiting one frame lets the animator act on the "Out" trigger, so the length read
            // next is that of the exit state.
            yield return null;
            yield return new WaitForSeconds(promptAnim.GetCurrentAnimatorStateInfo(0).length);
            promptAnim.gameObject.SetActive(false);
        }
    }
}

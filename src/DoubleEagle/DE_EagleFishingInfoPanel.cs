/*
 * Info panel for the fishing bonus. It switches the skip button, animates the pick prompt in and
 * out, and writes the "plays" counter to its own text field whenever the current or total play
 * count changes.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DoubleEagle
{
    public class DE_EagleFishingInfoPanel : InfoPanelBase
    {
        [Header("Honey Pot")]
        [SerializeField] private ImageButton skipButton;
        [SerializeField] private Animator promptAnim;
        [SerializeField] private TextMeshProUGUI playsInfoPanel;

        private readonly int promptOutTriggerID = Animator.StringToHash("Out");

        public void SetSkipButtonState(bool state)
        {
            skipButton.Disabled = !state;
        }

        /// <summary>
        /// Showing only activates the prompt object. Hiding fires the Out trigger and deactivates
        /// the object once that animation has played.
        /// </summary>
        public void SetActivePrompt(bool state)
        {
            if (state)
            {
                promptAnim.gameObject.SetActive(state);
            }
            else
            {
                promptAnim.SetTrigger(promptOutTriggerID);
                StartCoroutine(WaitPromptAnim());
            }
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

        /// <summary>
        /// playsDraftText receives currentPlay as {0} and totalPlays as {1}. The text is pushed
        /// both to the panel label and to OnPlaysValueChanged listeners.
        /// </summary>
        protected override void UpdatePlays()
        {
            string playsText = string.Format(playsDraftText, currentPlay, totalPlays);
            playsInfoPanel?.SetText(playsText);
            InvokeOnPlaysValueChanged(playsText);
        }

        /// <summary>
        /// Waits one frame so the animator has entered the Out state before its length is read.
        /// </summary>
        private IEnumerator WaitPromptAnim()
        {
            yield return null;
            yield return new WaitForSeconds(promptAnim.GetCurrentAnimatorStateInfo(0).length);
            promptAnim.gameObject.SetActive(false);
        }
    }
}

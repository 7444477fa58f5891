namespace Slot.ELNEVIA
{
    using System.Collections;
    using UnityEngine;
    using TMPro;

    public class FG2Slot_EagleFishingInfoPanel : InfoPanelBase
    {
        [Header("Honey Pot")][SerializeField] private ImageButton skipButton;
        [SerializeField] private Animator promptAnim;
        [SerializeField] private TextMeshProUGUI playsInfoPanel;
        /// <summary>
        /// Hashed once so each trigger call skips hashing the state name.
        /// </summary>
        private int promptOutTriggerID = Animator.StringToHash("Out");

        /// <summary>
        /// Sets the skip button state
        /// </summary>
        public void SetSkipButtonState(bool state)
        {
            skipButton.Disabled = !state;
        }

        /// <summary>
        /// Sets the prompt state
        /// </summary>
        public void SetActivePrompt(bool state)
        {
            // Showing only reactivates the prompt. Hiding plays the Out trigger first and
            // deactivates the object once that state's length has passed.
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
       
       
        /// <summary>
        /// Sets the current play
        /// </summary>
        public override void SetPlay(int currentPlay)
        {
            base.SetPlay(currentPlay);
            UpdatePlays();
        }

        /// <summary>
        /// Sets the total plays
        /// </summary>
        public override void SetTotalPlays(int totalPlays)
        {    
            base.SetTotalPlays(totalPlays);
            UpdatePlays();
        }

        /// <summary>
        /// Updates the plays texts on the panel
        /// </summary>
        protected override void UpdatePlays()
        {
            // Argument 0 is the current play and argument 1 the total.
            string playsString = string.Format(playsDraftText, this.currentPlay, this.totalPlays);
            // When no text field is assigned, listeners still receive the formatted string.
            playsInfoPanel?.SetText(playsString);
            InvokeOnPlaysValueChanged(playsString);
        }

        /// <summary>
        /// Waits for the animation to end before disabling the gameobject
        /// </summary>
        private IEnumerator WaitPromptAnim()
        {
            // One frame lets the animator enter the Out state, so the length read next is that
            // state's and not the previous one.
            yield return null;

            yield return new WaitForSeconds(promptAnim.GetCurrentAnimatorStateInfo(0).length);
            promptAnim.gameObject.SetActive(false);
        }
    }
}

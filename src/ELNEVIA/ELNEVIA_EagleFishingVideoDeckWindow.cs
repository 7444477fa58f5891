/*
 * Drives the video deck window for an ELNEVIA_PickPotBonus. Initialize subscribes to the bonus's
 * events so the deck reacts when the bonus waits for a pick, skips, moves to the wheel, or changes
 * or shows its prompt. When the window finishes opening, each deck pick button is slaved to the
 * fish spot button at the same index and the clover holder is hidden. Look-up, the volume button
 * and the gameToSprite renderer change together: turning look-up on disables volume and hides the
 * sprite, and turning it off does the reverse. Requests go out through two delegates that the deck
 * controller sets.
 */
namespace ELNEVIA
{
    using System;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;

    public class ELNEVIA_EagleFishingVideoDeckWindow : GameVideoDeckWindowBase<FG2GameController, ELNEVIA_GameLayout, MainButtonBar>
    {
        [Header("Eagle Fishing")]
        [SerializeField]
        private ImageButton skipButton;
        [SerializeField]
        private ImageButton volumeButton;
        [SerializeField]
        private SpriteRenderer gameToSprite;
        [SerializeField]
        private List<ImageButton> picks;
        [SerializeField]
        private List<ImageButton> clovers;
        [SerializeField]
        private GameObject cloverHolder;
        [SerializeField]
        private TMP_Text promptText;
        [SerializeField]
        private GameObject header;

        [SerializeField]
        private ELNEVIA_PickPotBonus eagleFishing;
        public System.Action OnRequestTurnOnLookUp;

        public System.Action OnRequestTurnOffLookUp;

        protected override void Start()
        {
            base.Start();
            Initialize();
        }

        private void Initialize() {
            // WaitingForPick turns look-up off, while skip and the wheel transition both turn it
            // on through LookUpAndHideVolume.
            eagleFishing.OnWaitingPickEvent += WaitingForPick;
            eagleFishing.OnPickEvent += LookUpOnPick;
            eagleFishing.OnSkipEvent += LookUpAndHideVolume;
            eagleFishing.OnTransistionToWheel += LookUpAndHideVolume;
            eagleFishing.OnPromptUpdated += updatePrompt;
            eagleFishing.OnShowPrompt += ShowPrompt;

        }

        private void ShowPrompt(bool value) {
            header.gameObject.SetActive(value);
        }
        protected override void CloseImmediateInternal()
        {
            base.CloseImmediateInternal();
            // The sprite is hidden here as well as in OnWindowCloseStart, so both the immediate
            // and the animated close paths leave it off.
            gameToSprite.enabled = false;
        }

        protected override void OnWindowCloseStart()
        {
            base.OnWindowCloseStart();

            gameToSprite.enabled = false;
        }
        protected override void OnWindowOpenEnd()
        {
            base.OnWindowOpenEnd();
            SetupPicks();
            cloverHolder.SetActive(false);
        }

        private void updatePrompt(string txt) {
            promptText.text = txt;

        }
        /// <summary>
        /// FishSpots needs at least as many entries as picks, because deck button i is paired with
        /// fish spot i. RemoveAllListeners clears any onClick handlers before the button is slaved
        /// to that spot.
        /// </summary>
        private void SetupPicks() {
            for (int i = 0; i < picks.Count; i++) {
                GenericButton button = picks[i];
                SpriteButton oriButton = eagleFishing.FishSpots[i].SpriteButton;
                button.onClick.RemoveAllListeners();
               
                button.SetSlaveMode(oriButton);
            }
        }

        public void EnablePicks(bool state) {
            foreach (ImageButton pick in picks) {
                pick.Interactable = state;
            }
        }

        public void EnableClovers(bool state) {
            foreach (ImageButton clover in clovers) {
                clover.Interactable = state;
            }

            // Turning clovers off leaves cloverHolder as it is; OnWindowOpenEnd is the only place
            // that hides it.
            if (state) {
                cloverHolder.SetActive(true);
            }
        }

        protected override void OnWindowOpenStart()
        {
            base.OnWindowOpenStart();
            // Volume is re-enabled at every opening, before any look-up request can disable it.
            volumeButton.Disabled = false;
        }

        /// <summary>
        /// Public, but also called through the bonus's OnSkipEvent and OnTransistionToWheel.
        /// </summary>
        public void LookUpAndHideVolume()
        {
            OnRequestTurnOnLookUp?.Invoke();
            volumeButton.Disabled = true;
            gameToSprite.enabled = false;
        }

        private void WaitingForPick()
        {
            HideLookUp();
          
        }

        public void HideLookUp()
        {
            OnRequestTurnOffLookUp?.Invoke();
            volumeButton.Disabled = false;
            gameToSprite.enabled = true;
        }

        private void LookUpOnPick(ELNEVIA_PickPot spot)
        {

        }

        private void OnPlayCounterChanges(string plays)
        {
        }
    }
}

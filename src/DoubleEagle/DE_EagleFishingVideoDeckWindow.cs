using System;
using System.Collections.Generic;
using UnityEngine;

namespace DoubleEagle
{
    /// <summary>
    /// Video-deck window of the eagle fishing bonus: its pick buttons mirror the fish spots, and
    /// look-up is requested after each pick or a skip.
    /// </summary>
    public class DE_EagleFishingVideoDeckWindow : GameVideoDeckWindowBase<DE_GameController, DE_GameLayout, MainButtonBar>
    {
        [Header("Eagle Fishing")]
        [SerializeField] private ImageButton volumeButton;
        [SerializeField] private SpriteRenderer gameToSprite;
        [SerializeField] private List<ImageButton> picks = new List<ImageButton>();
        [SerializeField] private DE_EagleFishingBonus eagleFishing;

        public Action OnRequestTurnOnLookUp;
        public Action OnRequestTurnOffLookUp;

        protected override void Start()
        {
            base.Start();

            // While a pick is awaited, look-up is off and volume on; a pick or a skip reverses it.
            eagleFishing.OnWaitingPickEvent += WaitingForPick;
            eagleFishing.OnPickEvent += spot => LookUpAndHideVolume();
            eagleFishing.OnSkipEvent += LookUpAndHideVolume;
        }

        protected override void OnWindowOpenStart()
        {
            base.OnWindowOpenStart();
            volumeButton.Disabled = false;
        }

        /// <summary>
        /// picks[i] drives FishSpots[i]. Listeners are cleared first, so opening the window again
        /// does not stack handlers.
        /// </summary>
        protected override void OnWindowOpenEnd()
        {
            base.OnWindowOpenEnd();

            for (int i = 0; i < picks.Count; i++)
            {
                picks[i].onClick.RemoveAllListeners();
                picks[i].SetSlaveMode(eagleFishing.FishSpots[i].SpriteButton);
            }
        }

        public void EnablePicks(bool state)
        {
            foreach (ImageButton pick in picks)
            {
                pick.Interactable = state;
            }
        }

        private void LookUpAndHideVolume()
        {
            OnRequestTurnOnLookUp?.Invoke();
            volumeButton.Disabled = true;
            gameToSprite.enabled = false;
        }

        private void WaitingForPick()
        {
            OnRequestTurnOffLookUp?.Invoke();
            volumeButton.Disabled = false;
            gameToSprite.enabled = true;
        }
    }
}

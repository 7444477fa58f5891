/*
 * Drives an auto-play toggle for the reel game. Pressing the auto-play button flips a flag and
 * sets the controller's IsAutoPlayActive, and when the reels are idle and the grid is not in
 * Collect or WinLine it simulates a play-button click. The grid state comes from modularGrid's
 * EvtStateChanged. The button stays gray and non-interactable until a cash update reports a
 * positive balance, and then the balance listener unsubscribes itself. The visual state is a
 * sprite swap, a tint and a play-button overlay that blocks manual play while auto-play is on.
 */
using System.Collections;
using Grid.OldModularGrid;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Games.RTR2._Scripts
{
    public class AutoPlayReel : MonoBehaviour
    {
        [SerializeField] private GenericButton autoPlayButton;
        
        [SerializeField] private GameObject playBtnOverlay;
        [SerializeField] private GenericButton playBtn;
        
        [SerializeField] private TMP_Text toggleBtnText;

        [SerializeField] private string startActionTxt;
        [SerializeField] private string stopActionTxt;
        
        /// <summary>
        /// Flipped by ToggleAutoPlay. CheckForFix reads it so that a delayed retry clicks only
        /// while auto-play is still on.
        /// </summary>
        [SerializeField] private bool isToggledAutoPlay;
        [SerializeField] private float delay = 1f;

        [SerializeField] private MainButtonBar mainButtonBarRef;
        [SerializeField] private ReelContainer reelContainer;

        /// <summary>
        /// Holds the last state received from EvtStateChanged and keeps the enum's default value
        /// until the first event arrives.
        /// </summary>
        [SerializeField] private GridState currentGridState;
        
        [SerializeField] protected RTR_Grid modularGrid;

        [SerializeField] private Image autoPlaySpriteRef;
        
        [SerializeField] private Sprite enableSprite;
        [SerializeField] private Sprite disabledSprite;
        

        void OnEnable()
        {
            autoPlayButton.onClick.AddListener(ToggleAutoPlay);
            

            modularGrid.EvtStateChanged += OnGridStateChanged;
            // This subscription is short-lived, because CheckTheBalance removes itself at the
            // first positive cash update.
            PulltabsPlayer.Instance.OnCashUpdated += CheckTheBalance;
            

        }

        void OnDisable()
        {
            autoPlayButton.onClick.RemoveListener(ToggleAutoPlay);
            
            modularGrid.EvtStateChanged -= OnGridStateChanged;
            
            PulltabsPlayer.Instance.OnCashUpdated -= CheckTheBalance;
        }

        void Start()
        {
            // Starts in the locked look: gray tint, disabled sprite, overlay on and button
            // non-interactable, until CheckTheBalance sees cash.
            DisableAutoPlayButton(true, Color.gray);
            SetNonInteractable(true);
            toggleBtnText.text = "AUTO PLAY";
            
            isToggledAutoPlay = false;

        }

        public void ToggleAutoPlay()
        {
            isToggledAutoPlay = !isToggledAutoPlay;
            
            if(isToggledAutoPlay) StartAction();
            else StopAction();
        }

        /// <summary>
        /// True in the two grid states during which StartAction holds back the simulated click.
        /// </summary>
        private bool CheckGridCurrentState()
        {
            return currentGridState == GridState.Collect || currentGridState == GridState.WinLine;
        }

       

        private void StartAction()
        {
            Singleton<AbstractGameController>.Instance.IsAutoPlayActive = true;
            
            // Clicks only while reels are stopped and the grid is not in Collect or WinLine.
            // StopAllCoroutines cancels any pending CheckForFix retry.
            if (!reelContainer.IsReelsSpinningStatus && !CheckGridCurrentState())
            {
                Debug.Log("START THE AUTO PLAY....");
                playBtn.DoSimulateClick();
                StopAllCoroutines();
            }
            
            // The red tint and the overlay mark auto-play as running even when no click was sent,
            // for example when the reels were still spinning.
            DisableAutoPlayButton(true, Color.red);
            toggleBtnText.text = stopActionTxt;
        }

        private void StopAction()
        {
            DisableAutoPlayButton(false, Color.white);
            toggleBtnText.text = startActionTxt;

            Singleton<AbstractGameController>.Instance.IsAutoPlayActive = false;
        }

        /// <summary>
        /// Whatever the name says, true shows disabledSprite and turns the play overlay on, while
        /// false shows enableSprite and hides it; the color is applied in both cases.
        /// </summary>
        private void DisableAutoPlayButton(bool toggleStatus, Color color)
        {
            if(toggleStatus)
            {
               autoPlaySpriteRef.sprite = disabledSprite;
               autoPlaySpriteRef.color = color;
               
               playBtnOverlay.SetActive(true);
   
            }
            else
            {
               autoPlaySpriteRef.sprite = enableSprite;
               autoPlaySpriteRef.color = color;

               playBtnOverlay.SetActive(false);
            }
        }

        private void SetNonInteractable(bool status)
        {
            if(status) autoPlayButton.Interactable = false;
            else autoPlayButton.Interactable = true;
        }

        /// <summary>
        /// With zero or negative cash it locks the button and keeps listening. With positive cash
        /// it unsubscribes and unlocks, so a later drop to zero does not relock it through this
        /// path.
        /// </summary>
        private void CheckTheBalance()
        {
            if(PulltabsPlayer.Instance.CashAmount <= 0)
            {
                DisableAutoPlayButton(true, Color.gray);
                SetNonInteractable(true);
                return;
            }
            

            // After this line the removal in OnDisable has nothing left to remove, because
            // removing a delegate that is not subscribed does nothing.
            PulltabsPlayer.Instance.OnCashUpdated -= CheckTheBalance;
            DisableAutoPlayButton(false, Color.white);
            SetNonInteractable(false);
            autoPlayButton.Interactable = true;
        }


        private void OnGridStateChanged(GridState currentState, GridState lastState)
        {
            currentGridState = currentState;
        }

        /// <summary>
        /// Locks the button with a gray tint or unlocks it with white; locking also schedules
        /// CheckForFix.
        /// </summary>
        private void DisableAutoPlayBtn(bool status)
        {
            DisableAutoPlayButton(status, status ? Color.gray : Color.white);
            SetNonInteractable(status);

            if (status)
            {
                StartCoroutine(CheckForFix());
            }
        }
        

        /// <summary>
        /// After delay seconds it clicks play again if the reels are stopped and auto-play is still
        /// toggled, without checking the grid state. StopAllCoroutines in StartAction cancels a
        /// pending retry.
        /// </summary>
        private IEnumerator CheckForFix()
        {
            yield return new WaitForSeconds(delay);

            if (!reelContainer.IsReelsSpinningStatus && isToggledAutoPlay)
            {
                Debug.Log("DO SIMULATION START THE AUTO PLAY....");
                playBtn.DoSimulateClick();
            }
        }
    }

}

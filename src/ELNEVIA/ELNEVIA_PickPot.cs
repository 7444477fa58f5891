/*
 * Represents one selectable pot in a pick game. A click on its sprite button raises OnSelectEvent
 * with the pot itself. The owner then drives the visuals through Splash, DimPot, DimToHighlight,
 * PlayAnticipation and the reveal setters. WinMessage only stores text; ShowText is what displays
 * it, so the message must be set first. ShowImage swaps the text for a wheel symbol, and
 * ResetAnimState returns the animator to an unselected state for the next round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Spine.Unity;

namespace ELNEVIA
{
    public class ELNEVIA_PickPot : MonoBehaviour
    {
        [SerializeField] private SpriteButton spriteBtn;
        [SerializeField] private TMP_Text winningText;
        [SerializeField] private ELNEVIA_GridSlotSymbol wheelBonusSymbol;
        public SkeletonAnimation MergePotZap;

        [Header("SFX")]
        [SerializeField] private CustomAudioClip splashSfx;
        [SerializeField] private CustomAudioClip winGlowSfx;
        [SerializeField] private CustomAudioClip valueRevealSfx;
        [SerializeField] private CustomAudioClip dimSfx;
        [SerializeField] private CustomAudioClip anticipationSfx;

        /// <summary>
        /// The animator parameter names are hashed once per instance so that triggers and bools are
        /// set by id.
        /// </summary>
        private readonly int spotShimmerTriggerID = Animator.StringToHash("Shimmer");
        private readonly int spotSelectedBoolID = Animator.StringToHash("Selected");
        private readonly int spotHighlightTriggerID = Animator.StringToHash("Highlight");
        private readonly int spotDimmedTriggerID = Animator.StringToHash("Dimmed");
        private readonly int spotDimmedToHighlightTriggerID = Animator.StringToHash("DimmedToReveal");
        private readonly int spotWinTriggerID = Animator.StringToHash("Win_Glow_Intro");
        private readonly int spotOutroTriggerID = Animator.StringToHash("Win_Glow_Outro");
        private readonly int spotAnticipationTriggerID = Animator.StringToHash("Anticipation");

        private string winMessage;

        [Header("Visual")]
        [SerializeField] private Animator animator;

        public bool Interactable
        {
            get => spriteBtn.Interactable;
            set => spriteBtn.Interactable = value;
        }

        public float SelectionValue
        {
            // The selection value lives in the shader float "_Float" of the button's renderer
            // material. Reading .material gives that renderer its own material instance, so the
            // value only affects this pot.
            get => spriteBtn.spriteRenderer.material.GetFloat("_Float");
            set => spriteBtn.spriteRenderer.material.SetFloat("_Float", value);
        }

        public event Action<ELNEVIA_PickPot> OnSelectEvent;

        public string WinMessage
        {
            // The message is write-only and is held until ShowText reveals it.
            set => winMessage = value;
        }
        public bool ShowText
        {
            // This passes the stored message, so changing WinMessage afterwards has no effect
            // until ShowText is set again.
            set => EnableText(value, winMessage);
        }
        public bool ShowImage
        {
            set => EnableImage(value);
        }

        public SpriteButton SpriteButton => spriteBtn;

        private void Start()
        {
            // Clicks are only forwarded once Start has subscribed to the button.
            spriteBtn.onClick.AddListener(Interact);
        }

        private void Interact()
        {
            OnSelectEvent?.Invoke(this);
        }

        public void SelectSpot(bool state)
        {
            animator.SetBool(spotSelectedBoolID, state);
        }

        public void Splash()
        {
            splashSfx.Play();
            // Highlight fires at once, and 0.2 seconds later the glow sound plays and Selected is
            // set to true.
            animator.SetTrigger(spotHighlightTriggerID);

            StartCoroutine(PlayWinAnimation());
        }

        private IEnumerator PlayWinAnimation()
        {
            yield return new WaitForSeconds(0.2f);
            winGlowSfx.Play();
            animator.SetBool(spotSelectedBoolID, true);
        }
        
        private IEnumerator DisableSpotRoutine()
        {
            yield return null;
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
        }

        public void ResetAnimState()
        {
            animator.gameObject.SetActive(true);
            // Clearing a Highlight trigger the animator has not yet used stops it from firing
            // after the reset, in the next round.
            animator.ResetTrigger(spotHighlightTriggerID);
            SelectSpot(false);
        }

        public float PlayAnticipation()
        {
            animator.SetTrigger(spotShimmerTriggerID);
            // The trigger is only acted on during a later animator update, so this returns the
            // length of the state that is current when the call is made.
            return animator.GetCurrentAnimatorStateInfo(0).length;
        }

        private void EnableText(bool isEnabled, string winValue)
        {
            // The text is written even when hiding, so the label always holds the last message
            // passed in.
            winningText.text = winValue;
            winningText.gameObject.SetActive(isEnabled);
            if (isEnabled)
            {
                valueRevealSfx.Play();
            }
        }
        private void EnableImage(bool isEnabled)
        {
            wheelBonusSymbol.gameObject.SetActive(isEnabled);
            // The label and the wheel symbol are kept mutually exclusive: showing one hides the
            // other.
            winningText.gameObject.SetActive(!isEnabled);

            if (isEnabled)
            {
                // The wheel symbol is set again on every reveal, along with the reveal sound.
                wheelBonusSymbol.SetSymbol(SymbolType.Wheel);
                valueRevealSfx.Play();
            }
        }

        public void TriggerWheel()
        {
            wheelBonusSymbol.TriggerAnimation();
        }

        public void DimPot()
        {
            dimSfx.Play();
            animator.SetTrigger(spotDimmedTriggerID);
        }

        public void DimToHighlight()
        {
            animator.SetTrigger(spotDimmedToHighlightTriggerID);
        }
    }
}

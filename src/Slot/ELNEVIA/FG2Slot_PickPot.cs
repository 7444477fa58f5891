/*
 * One pickable pot of the pick bonus. A click on its SpriteButton raises OnSelectEvent with the
 * pot itself, and the animator plays the selected, splash, win glow, anticipation and outro states
 * on request. WinMessage only stores text. Setting ShowText pushes that stored text into the label
 * and shows or hides it, playing the reveal sound when shown. SelectionValue reads and writes the
 * "_Float" property of the sprite's material, which DimPot tweens to 0.
 */
namespace Slot.ELNEVIA
{
    using System;
    using System.Collections;
    using DG.Tweening;
    using UnityEngine;
    using TMPro;

    public class FG2Slot_PickPot : MonoBehaviour
    {
        [SerializeField] private SpriteButton spriteBtn;
        [SerializeField] private TMP_Text winningText;

        [Header("SFX")]
        [SerializeField] private CustomAudioClip splashSfx;
        [SerializeField] private CustomAudioClip winGlowSfx;
        [SerializeField] private CustomAudioClip valueRevealSfx;
        [SerializeField] private CustomAudioClip dimSfx;
        [SerializeField] private CustomAudioClip anticipationSfx;

        private string winMessage;

        [Header("Visual")]
        [SerializeField] private Animator animator;

        private readonly int spotSelectedBoolID = Animator.StringToHash("Selected");
        private readonly int spotSplashTriggerID = Animator.StringToHash("Splash");
        private readonly int spotWinTriggerID = Animator.StringToHash("Win_Glow_Intro");
        private readonly int spotOutroTriggerID = Animator.StringToHash("Win_Glow_Outro");
        private readonly int spotAnticipationTriggerID = Animator.StringToHash("Anticipation");

        public bool Interactable
        {
            get => spriteBtn.Interactable;
            set => spriteBtn.Interactable = value;
        }

        public float SelectionValue
        {
            // Renderer.material returns this renderer's own material instance, so changing the
            // value on one pot does not change the others.
            get => spriteBtn.spriteRenderer.material.GetFloat("_Float");
            set => spriteBtn.spriteRenderer.material.SetFloat("_Float", value);
        }

        public string WinMessage
        {
            set => winMessage = value;
        }

        public bool ShowText
        {
            // Set WinMessage first; the stored value is read at the moment this is set.
            set => EnableText(value, winMessage);
        }

        public SpriteButton SpriteButton
        {
            get => spriteBtn;
        }

        public event Action<FG2Slot_PickPot> OnSelectEvent;

        private void Start()
        {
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
            animator.SetTrigger(spotSplashTriggerID);
            // The win glow follows the splash after a 0.2 second delay.
            StartCoroutine(PlayWinAnimation());
        }

        public void SetActiveSpot(bool state)
        {
            animator.gameObject.SetActive(state);
        }

        public void PlayOutro()
        {
            animator.SetTrigger(spotOutroTriggerID);
        }

        private IEnumerator PlayWinAnimation()
        {
            yield return new WaitForSeconds(0.2f);
            winGlowSfx.Play();
            // Triggered by name; this is the same parameter as spotWinTriggerID.
            animator.SetTrigger("Win_Glow_Intro");            
        }

        private IEnumerator DisableSpotRoutine()
        {
            yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
            SetActiveSpot(false);
        }

        public void ResetAnimState()
        {
            animator.gameObject.SetActive(true);
            // Clears a splash trigger that was set but not yet used, so it cannot fire after the
            // reset.
            animator.ResetTrigger(spotSplashTriggerID);
            SelectSpot(false);
        }

        public float PlayAnticipation()
        {
            animator.SetTrigger(spotAnticipationTriggerID);
            // Reads the state that is playing at the moment of the call, since the trigger takes
            // effect on a later animator update; the caller uses the result as a wait time.
            return animator.GetCurrentAnimatorStateInfo(0).length;
        }
        
        private void EnableText(bool isEnabled, string winValue)
        {
            winningText.text = winValue;
            winningText.gameObject.SetActive(isEnabled);
            if (isEnabled)
            {
                valueRevealSfx.Play();
            }
        }

        public void DimPot()
        {
            dimSfx.Play();
            // Fades SelectionValue from its current value to 0 over one second.
            DOTween.To(() => SelectionValue, x => SelectionValue = x, 0f, 1f);
        }
    }
}

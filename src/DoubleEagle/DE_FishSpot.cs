/*
 * A single pick spot in the fishing bonus. A click on its SpriteButton raises OnSelectEvent with
 * this spot. The spot plays its splash, glow, anticipation and dim animations through one Animator
 * and shows a value text. SelectionValue lives in the "_Float" property of the button's material,
 * which the honey sprite shares.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace DoubleEagle
{
    public class DE_FishSpot : MonoBehaviour
    {
        [SerializeField] SpriteButton spriteBtn;
        [SerializeField] TMP_Text winningText;

        [Header("SFX")]
        [SerializeField] private CustomAudioClip splashSfx;
        [SerializeField] private CustomAudioClip winGlowSfx;
        [SerializeField] private CustomAudioClip valueRevealSfx;
        [SerializeField] private CustomAudioClip dimSfx;
        [SerializeField] private CustomAudioClip anticipationSfx;

        string winMessage;

        public bool Interactable { get { return spriteBtn.Interactable; } set { spriteBtn.Interactable = value; } }
        /// <summary>
        /// Reads and writes the material float directly. ResetPots sets it to 1, and DimPot tweens
        /// it to 0.
        /// </summary>
        public float SelectionValue { get { return spriteBtn.spriteRenderer.material.GetFloat("_Float"); } set { spriteBtn.spriteRenderer.material.SetFloat("_Float", value); } }

        /// <summary>
        /// Write-only. The message is stored here and shown only when ShowText is set, so set it
        /// first.
        /// </summary>
        public string WinMessage { set { winMessage = value; } }

        /// <summary>
        /// Setting true shows the stored message and plays the reveal sound. Setting false hides
        /// the text and overwrites it with the stored message.
        /// </summary>
        public bool ShowText { set { EnableText(value, winMessage); } }

        public SpriteRenderer honeySpriteRenderer;

        [Header("Visual")]
        [SerializeField] private Animator animator;
        [SerializeField] private GameObject m_LoseAnimation;

        public event Action<DE_FishSpot> OnSelectEvent;

        private readonly int spotSelectedBoolID = Animator.StringToHash("Selected");
        private readonly int spotSplashTriggerID = Animator.StringToHash("Splash");
        private readonly int spotWinTriggerID = Animator.StringToHash("Win_Glow_Intro");
        private readonly int spotOutroTriggerID = Animator.StringToHash("Win_Glow_Outro");
        private readonly int spotAnticipationTriggerID = Animator.StringToHash("Anticipation");

        public SpriteButton SpriteButton => spriteBtn;

        void Start()
        {
            spriteBtn.onClick.AddListener(Interact);
            // Assigning the same material to both renderers makes SelectionValue change both.
            honeySpriteRenderer.material = SpriteButton.spriteRenderer.material;
        }

        void Interact()
        {
            OnSelectEvent?.Invoke(this);
        }

        public void SelectSpot(bool state)
        {
            animator.SetBool(spotSelectedBoolID, state);
        }

        /// <summary>
        /// The splash fires at once, and the glow intro and its sound follow 0.2 s later.
        /// </summary>
        public void Splash()
        {
            splashSfx.Play();
            animator.SetTrigger(spotSplashTriggerID);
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
            animator.SetTrigger("Win_Glow_Intro");
        }

        /// <summary>
        /// Reactivates the animator, clears any pending splash trigger, unhighlights the spot and
        /// hides the lose effect.
        /// </summary>
        public void ResetAnimState()
        {
            animator.gameObject.SetActive(true);
            animator.ResetTrigger(spotSplashTriggerID);
            SelectSpot(false);
            m_LoseAnimation.SetActive(false);
        }

        /// <summary>
        /// Fires the trigger and returns the length of the layer-0 state that is current at call
        /// time. The bonus waits on that length.
        /// </summary>
        public float PlayAnticipation()
        {
            animator.SetTrigger(spotAnticipationTriggerID);
            return animator.GetCurrentAnimatorStateInfo(0).length;
        }

        void EnableText(bool isEnabled, string winValue)
        {
            winningText.text = winValue;
            winningText.gameObject.SetActive(isEnabled);
            if (isEnabled)
            {
                valueRevealSfx.Play();
            }
        }

        /// <summary>
        /// Shows the lose effect and tweens SelectionValue from its current value to 0 over 1
        /// second.
        /// </summary>
        public void DimPot()
        {
            dimSfx.Play();
            m_LoseAnimation.SetActive(true);
            DOTween.To(() => SelectionValue, x => SelectionValue = x, 0, 1);
        }
    }
}

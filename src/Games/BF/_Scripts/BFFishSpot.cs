/*
 * Drives one selectable fishing spot. A click on the sprite button raises OnSelectEvent with the
 * spot itself, and the caller then runs the reveal through the public methods. Splash, PlayOutro,
 * SelectSpot and PlayAnticipation set parameters on one Animator. DimPot plays a Spine lose
 * animation and fades the shader value, and ShowText reveals the message stored through
 * WinMessage.
 */
using System;
using System.Collections;
using DG.Tweening;
using Spine.Unity;
using TMPro;
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFFishSpot : MonoBehaviour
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

        private readonly int spotSelectedBoolID=Animator.StringToHash("Selected");
        private readonly int spotSplashTriggerID=Animator.StringToHash("Splash");
        private readonly int spotWinTriggerID=Animator.StringToHash("Win_Glow_Intro");
        private readonly int spotOutroTriggerID=Animator.StringToHash("Win_Glow_Outro");
        private readonly int spotAnticipationTriggerID  =Animator.StringToHash("Anticipation");
        public event Action<BFFishSpot> OnSelectEvent;
        public SpriteRenderer honeySpriteRenderer;
     
        public bool Interactable
        {
            get => spriteBtn.Interactable;
            set => spriteBtn.Interactable = value;
        }

        public float SelectionValue
        {
            // Reads and writes the shader property _Float on the button sprite's material, which
            // DimPot tweens down to zero.
            get => spriteBtn.spriteRenderer.material.GetFloat("_Float");
            set => spriteBtn.spriteRenderer.material.SetFloat("_Float", value);
        }

        [Header("Visual")]
        [SerializeField] private Animator animator;
        [SerializeField] private SkeletonAnimation m_LoseAnimation;
        [SerializeField] private AnimationReferenceAsset m_LoseAnimationState;

        public string WinMessage
        {
            set=>winMessage=value;
        }

        public bool ShowText
        {
            // Shows or hides the text using the message last stored by WinMessage, so WinMessage
            // must be set before passing true.
            set => EnableText(value,winMessage);
        }

        public SpriteButton SpriteButton => spriteBtn;

        private void Start()
        {
            spriteBtn.onClick.AddListener(Interact);
            // Reading material gives the button renderer its own material instance. Handing that
            // instance to the honey renderer makes both sprites follow the same _Float value.
            honeySpriteRenderer.material = spriteBtn.spriteRenderer.material;
        }

        private void Interact()=>OnSelectEvent?.Invoke(this);
        

        public void SelectSpot(bool state)
        {
            animator.SetBool(spotSelectedBoolID,state);
        }
        
        public void Splash()
        {
            splashSfx.Play();
            animator.SetTrigger(spotSplashTriggerID);
            // The glow sound and trigger come 0.2 seconds after the splash, delayed by
            // PlayWinAnimation.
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

        public void ResetAnimState()
        {
            animator.gameObject.SetActive(true);
            // Clears a Splash trigger that may still be pending, so a reused spot does not replay
            // the splash.
            animator.ResetTrigger(spotSplashTriggerID);
            SelectSpot(false);
        }

        public float PlayAnticipation()
        {
            animator.SetTrigger(spotAnticipationTriggerID);
            // Returns the length of the state layer 0 is in when this is called, which the caller
            // can use as a wait time.
            return animator.GetCurrentAnimatorStateInfo(0).length;
        }

        private void EnableText(bool isEnabled,string winValue)
        {
            winningText.text = winValue;
            // The text is assigned even when it is being hidden, and the reveal sound plays only
            // when it is shown.
            winningText.gameObject.SetActive(isEnabled);
            if (isEnabled)
            {
                valueRevealSfx.Play();
            }
        }

        public void DimPot()
        {
            dimSfx.Play();
            m_LoseAnimation.state.SetAnimation(0, m_LoseAnimationState ,false);
            // Fades SelectionValue from its current value to 0 over one second, which dims both
            // sprites that share the material.
            DOTween.To(() => SelectionValue, x => SelectionValue = x, 0f, 1f);
        }
    }
}

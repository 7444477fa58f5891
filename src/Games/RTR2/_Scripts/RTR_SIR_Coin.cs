using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

namespace Games.RTR2._Scripts
{
    /// <summary>
    /// One coin of the Strike It Rich pick grid. A pick plays the turning animation of the revealed
    /// type and then shows its face; a skip shows the face at once. Removed and faded coins stay
    /// on the grid dimmed until ResetVisuals.
    /// </summary>
    public class RTR_SIR_Coin : SpriteButton
    {
        private const float FadedAlpha = 0.4f;

        [Header("Strike It Rich Coin")]
        [SerializeField] private RTR_PickTypeToSpriteMap pickTypeToSpriteMap;
        [SerializeField] private PlayableDirector turnDirector;
        [SerializeField] private Sprite backSprite;
        [SerializeField] private GameObject focusHighlight;

        /// <summary>
        /// Raised when the turn shows the face, before OnEndSelectAnimationEvent.
        /// </summary>
        public event Action<RTR_SIR_Coin> OnCheckpointSelectAnimationEvent;
        public event Action<RTR_SIR_Coin> OnEndSelectAnimationEvent;
        public event Action<RTR_SIR_Coin> OnEndSkipSelectAnimationEvent;
        public event Action<RTR_SIR_Coin> OnEndRemoveAnimationEvent;
        public event Action<RTR_SIR_Coin> OnResetVisuals;

        private RTR_PickType? revealedPick;

        public void ResetVisuals()
        {
            StopAllCoroutines();
            revealedPick = null;
            spriteRenderer.sprite = backSprite;
            spriteRenderer.color = Color.white;
            SetFocus(false);
            Disabled = false;
            OnResetVisuals?.Invoke(this);
        }

        public void SetFocus(bool focus)
        {
            if (focusHighlight != null)
            {
                focusHighlight.SetActive(focus);
            }
        }

        public void Select(RTR_PickType pick)
        {
            Disabled = true;
            StartCoroutine(SelectRoutine(pick));
        }

        private IEnumerator SelectRoutine(RTR_PickType pick)
        {
            if (turnDirector != null)
            {
                turnDirector.playableAsset = pickTypeToSpriteMap.GetAnimation(pick);
                turnDirector.time = 0;
                turnDirector.Play();
                yield return new WaitForSeconds((float)turnDirector.duration);
            }

            ShowFace(pick);
            OnCheckpointSelectAnimationEvent?.Invoke(this);
            OnEndSelectAnimationEvent?.Invoke(this);
        }

        public void SkipSelect(RTR_PickType pick)
        {
            Disabled = true;
            ShowFace(pick);
            OnEndSkipSelectAnimationEvent?.Invoke(this);
        }

        /// <summary>
        /// A coin that was never turned shows the removed type's face before it dims.
        /// </summary>
        public void AnimateRemove(RTR_PickType removedPick)
        {
            Disabled = true;
            if (revealedPick == null)
            {
                ShowFace(removedPick);
            }
            Fade();
            OnEndRemoveAnimationEvent?.Invoke(this);
        }

        public void Fade()
        {
            var color = spriteRenderer.color;
            color.a = FadedAlpha;
            spriteRenderer.color = color;
        }

        private void ShowFace(RTR_PickType pick)
        {
            revealedPick = pick;
            spriteRenderer.sprite = pickTypeToSpriteMap.GetSprite(pick);
        }
    }
}

/*
 * Adds an egg Spine overlay to a grid slot. Showing the egg hides the base symbol image and shows
 * its border; hiding the egg brings the image back and clears the border. It also holds a jackpot
 * symbol type for other code to read.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Games.WFD2._Scripts
{
    public class WFD_TreasureGridSlot : WFD_GridSlot
    {
        [SerializeField] SkeletonGraphic skeleton;
        [SerializeField] AnimationReferenceAsset idleAnim;

        SymbolType jackpotType;
        public SymbolType JackpotType => jackpotType;

        public void PlayEggAnimation(AnimationReferenceAsset anim, bool loop = false)
        {
            // ShowEggSpine first sets the idle animation, and the next line replaces it on track 0
            // at once.
            ShowEggSpine(true);
            skeleton.AnimationState.SetAnimation(0, anim, loop);
        }

        public void ShowEggSpine(bool value)
        {
            Debug.Log($"{skeleton.name} Set to {value}");
            skeleton.gameObject.SetActive(value);
            if (value)
            {
                Debug.Log($"{skeleton.name} playing animation {idleAnim.name}");
                // The idle animation plays once, not on a loop.
                skeleton.AnimationState.SetAnimation(0, idleAnim, false);
            }

            // The base sprite is the reverse of the egg: visible only when the egg is hidden.
            HideBaseSymbolSprite(!value);
        }

        void HideBaseSymbolSprite(bool value)
        {
            Image.gameObject.SetActive(value);
            if (value)
            {
                // The image's visibility decides the border: cleared when the image shows, lit
                // (for bordered types) when the egg covers it.
                ResetBorder();
            }
            else
            {
                ShowBorder();
            }
        }

        public void SetJackpotIndex(SymbolType type)
        {
            jackpotType = type;
        }
    }
}

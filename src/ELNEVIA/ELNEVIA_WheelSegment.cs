/*
 * A single wheel segment that shows a sprite and a value label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ELNEVIA
{
    public class ELNEVIA_WheelSegment : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private TextMeshPro valueText;
        private string prizeValue;
        /// <summary>
        /// Stores the value and shows it. GetValue reads the label text, not the stored prizeValue.
        /// </summary>
        public void SetValue(string value)
        {
            prizeValue = value;
            valueText.text = value;
        }

        public void SetVisual(Sprite visualSp)
        {
            spriteRenderer.enabled = true;
            spriteRenderer.sprite = visualSp;
        }

        /// <summary>
        /// Clears the sprite as well as hiding it, so GetValue then returns a null sprite.
        /// </summary>
        public void DisableSpriteRenderer()
        {
            spriteRenderer.enabled = false;
            spriteRenderer.sprite = null;
        }
        //this returns the segment value as tuple
        public (Sprite, string) GetValue()
        {
            return (spriteRenderer.sprite, valueText.text);

        }

    }
}

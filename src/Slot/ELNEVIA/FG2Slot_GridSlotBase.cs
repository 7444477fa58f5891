/*
 * Grid slot that derives its symbol's sorting order from its coordinates. It raises an event when
 * its focus changes and can darken its symbol to grey, instantly or over a 1 second tween.
 * AppearRaw clears all state flags and any darkening at once.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Slot.ELNEVIA {
    public class FG2Slot_GridSlotBase : SpriteAbstractGridSlot {
        public event Action<FG2Slot_GridSlotBase, bool> OnSetFocusedEvent;
        private int defaultSortingOrder;
        private Tween darkenTween;
        /// <summary>
        /// Grey level for darkened symbols. Red, green and blue are all set to it.
        /// </summary>
        private const float m_DarkenedCol = 0.19607843f;

        /// <summary>
        /// Snaps the slot to its shown state. It clears every flag polled by the grid's waits and
        /// stops a running darken tween so it can't overwrite the reset colour.
        /// </summary>
        public override void AppearRaw() {
            isAppearing = false;
            isTriggering = false;
            isHiding = false;
            isExpecting = false;
            darkenTween?.Kill();

            if (SlotSymbol != null) {
                SlotSymbol.AppearRaw();
                SlotSymbol.color = Color.white;
            }
        }
        
        public override void SetFocused(bool value, bool useTransition = true) {
            base.SetFocused(value, useTransition);
            OnSetFocusedEvent?.Invoke(this, value);
        }

        public override void SetCoords(Vector2Int id) {
            base.SetCoords(id);
            // Sorting order is x + y, so slot (2, 3) gets 5 and slots further right or higher draw
            // on top. SlotSymbol must exist before this is called.
            defaultSortingOrder = id.x + id.y;
            SlotSymbol.SetSortingOrder(defaultSortingOrder);
        }

        public void ResetSortingOrder() {
            SlotSymbol.SetSortingOrder(defaultSortingOrder);
        }

        public void OffsetSortingOrder(int offsetAmount) {
            SlotSymbol.SetSortingOrder(defaultSortingOrder + offsetAmount);
        }

        /// <summary>
        /// Kills any running tween first so that two tweens never fight over the colour.
        /// </summary>
        public void Darken(bool darken, bool tweenColor) {
            var targetColor = darken ? new Color(m_DarkenedCol, m_DarkenedCol, m_DarkenedCol, 1f) : Color.white;
            darkenTween?.Kill();
            if (tweenColor) {
                var currentCol = SlotSymbol.color;

                // Tweens a local copy of the colour and applies only its red channel to all three
                // channels. The result is always grey, and any non-grey tint on the symbol is
                // lost.
                darkenTween = DOTween.To(getter: () => currentCol,
                    setter: x => currentCol = x,
                    endValue: targetColor, duration: 1f).OnUpdate(() => SetValue(currentCol.r));
            }
            else {
                SetValue(targetColor.r);
            }
        }

        /// <summary>
        /// Writes val to red, green and blue and forces alpha to 1.
        /// </summary>
        private void SetValue(float val)
        {
            var currentCol = SlotSymbol.color;
            currentCol = new Color(val, val, val, 1);
            SlotSymbol.color = currentCol;
        }
    }
}

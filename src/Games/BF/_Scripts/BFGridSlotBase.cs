/*
 * Grid slot that adds focus notification, a coordinate-based sorting order and darkening to the
 * sprite slot. SetCoords fixes a default order that ResetSortingOrder and OffsetSortingOrder work
 * from. Darken and AppearRaw share one colour tween, so only one thing drives the symbol colour at
 * a time.
 */
using System;
using UnityEngine;
using DG.Tweening;

namespace Games.BF._Scripts
{
    public class BFGridSlotBase : SpriteAbstractGridSlot
    {
        public event Action<BFGridSlotBase, bool> OnSetFocusedEvent;

        private int defaultSortingOrder;
        private Tween colorTween;


        /// <summary>
        /// Clearing all four flags lets the grid's WaitWhile waits finish. The colour tween is
        /// killed so it cannot repaint the symbol after it is reset to white.
        /// </summary>
        public override void AppearRaw()
        {
            isAppearing = false;
            isTriggering = false;
            isHiding = false;
            isExpecting = false;
            SlotSymbol?.AppearRaw();
            colorTween?.Kill();
            SlotSymbol.color = Color.white;
        }

        public override void SetFocused(bool value, bool useTransition = true)
        {
            base.SetFocused(value, useTransition);
            OnSetFocusedEvent?.Invoke(this, value);
        }

        public override void SetCoords(Vector2Int id)
        {
            base.SetCoords(id);
            // For example, coordinates (2, 1) give order 3. Slots with equal x + y share an order.
            defaultSortingOrder = id.x + id.y;
            SlotSymbol.SetSortingOrder(defaultSortingOrder);
        }

        public void ResetSortingOrder()
        {
            SlotSymbol.SetSortingOrder(defaultSortingOrder);
        }
        
        public void OffsetSortingOrder(int offsetAmount)
        {
            SlotSymbol.SetSortingOrder(defaultSortingOrder + offsetAmount);
        }

        /// <summary>
        /// The tween path animates a copy of the current colour over 1 second and applies only its
        /// red channel as an opaque grey, so darkenColor is treated as a grey.
        /// </summary>
        public void Darken(bool darken, bool tweenColor = false)
        {
            Color baseColor = darken ? darkenColor : Color.white;
            colorTween?.Kill();
            if (tweenColor)
            {
                Color currentColor = SlotSymbol.color;
                colorTween = DOTween.To(()=> currentColor, y=> currentColor = y, baseColor, 1f).OnUpdate(() => SetMultiplierColor(currentColor.r) );
                return;
            }

            SlotSymbol.color = baseColor;
        }

        private void SetMultiplierColor(float val)
        {
            SlotSymbol.color = new Color(val,val,val,1);
        }
    }
}

/*
 * Grid slot that clears its own state flags on a raw appear, raises OnSetFocusedEvent after
 * focusing, derives a sorting order from its coordinates and darkens its symbol, with or without a
 * tween.
 */
using UnityEngine;
using DG.Tweening;


namespace ELNEVIA
{
	public class ELNEVIA_GridSlotBase : SpriteAbstractGridSlot
	{
		private int defaultSortingOrder;
		private Tween darkenTween;
		public event System.Action<ELNEVIA_GridSlotBase, bool> OnSetFocusedEvent;

		public override void AppearRaw()
		{
			// Clearing all four flags lets the grid's WaitWhile checks pass; the darken tween is
			// killed so it cannot later overwrite the white colour.
			isAppearing = false;
			isTriggering = false;
			isHiding = false;
			isExpecting = false;
			darkenTween?.Kill();

			if (SlotSymbol != null)
			{
				SlotSymbol.AppearRaw();
				SlotSymbol.color = Color.white;
			}
		}

        public override void SetFocused(bool value, bool useTransition = true)
        {
            base.SetFocused(value, useTransition);
            OnSetFocusedEvent?.Invoke(this, value);
        }

        public override void SetCoords(Vector2Int id)
		{
			base.SetCoords(id);

			// The order is x + y, so slot (3,2) gets 5; OffsetSortingOrder adds to this stored
			// value and ResetSortingOrder restores it.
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

		public void Darken(bool darken, bool tweenColor)
		{
			Color endColor = darken ? darkenColor : Color.white;
			darkenTween?.Kill();
			darkenTween = null;

			if (tweenColor)
			{
				var tempColor = SlotSymbol.color;
				// The tween moves a copy of the symbol colour to endColor over one second, and
				// each update applies its red channel as a grey level with full alpha.
				darkenTween = DOTween.To(() => tempColor, y => tempColor = y, endColor, 1f).OnUpdate(() => { UpdateRendererColor(tempColor.r); });
			}
			else
			{
				SlotSymbol.color = endColor;
			}
		}

		private void UpdateRendererColor(float val)
		{
			Color symbolColor = SlotSymbol.color;
			symbolColor = new Color(val, val, val, 1);
			SlotSymbol.color = symbolColor;
		}
	}
}

using UnityEngine;

namespace DoubleEagle
{
    /// <summary>
    /// Sprite grid slot of this game. Its sorting order follows its coordinates, so later columns
    /// and rows draw on top, and winlines can raise it for a while.
    /// </summary>
    public class DE_GridSlotBase : SpriteAbstractGridSlot
    {
        private int defaultSortingOrder;

        /// <summary>
        /// Shows the symbol at once. Every state flag is cleared, so the grid's waits never stay
        /// blocked on this slot.
        /// </summary>
        public override void AppearRaw()
        {
            isAppearing = false;
            isTriggering = false;
            isHiding = false;
            isExpecting = false;

            if (SlotSymbol != null)
            {
                SlotSymbol.AppearRaw();
                SlotSymbol.color = Color.white;
            }
        }

        /// <summary>
        /// The default sorting order is x + y: slot (2,1) gets 3.
        /// </summary>
        public override void SetCoords(Vector2Int id)
        {
            base.SetCoords(id);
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
    }
}

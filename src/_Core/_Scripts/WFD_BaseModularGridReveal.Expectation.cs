namespace _Core._Scripts
{
    public abstract partial class WFD_BaseModularGridReveal
    {
        /// <summary>
        /// The target expects once the slot that times it has appeared and the expectation delay
        /// has passed; with unFade it is unfaded as soon as that slot has appeared.
        /// </summary>
        protected virtual void PlayExpectationForSlot(string id,
            AbstractGridSlot slotForTimeCalc, AbstractGridSlot slotForExpect, bool unFade = false)
        {
            int indexOfTimingSlot = modularGrid.Slots.IndexOf(slotForTimeCalc);
            float time = GetShowEventTime(indexOfTimingSlot, columnShowDelay, rowShowDelay,
                symbolShowDelay, generalShowDelay);

            _timedEvents.AddTimedEvent($"{slotForExpect.name}-{id}",
                time + showAnimationTime + expectationDelay, slotForExpect.Expect);

            if (unFade)
            {
                _timedEvents.AddTimedEvent($"UnFade-{slotForExpect.name}-{id}",
                    time + showAnimationTime, () => UnFadeTargetSlot(slotForExpect));
            }
        }
    }
}

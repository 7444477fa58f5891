/*
 * A grid slot that pulses its symbol's scale while an expectation is shown. Expect starts a
 * coroutine that grows the symbol to 1.1 and then loops between 0.9 and 1.1. EndExpectation stops
 * that loop and eases the symbol from its current scale back to 1. The remaining public methods
 * pass win animation and sprite requests on to the RTR slot symbol.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Timeline;
using Grid.OldModularGrid;

#pragma warning disable 618
namespace Games.RTR2._Scripts.Grid
{
    public class RTR_GridSlot : AbstractGridSlot
    {
        /// <summary>
        /// The scale keyframes are a 0.17 s rise from 1 to 1.1, then a loop of 1.1→0.9 and 0.9→1.1
        /// at 0.35 s each. One full pulse therefore lasts 0.7 s.
        /// </summary>
        private AnimRoutineConfigVector3 popInStartConfig = new AnimRoutineConfigVector3(Vector3.one, Vector3.one * 1.1f, 0.17f);
        private AnimRoutineConfigVector3 popOutConfig = new AnimRoutineConfigVector3(Vector3.one * 1.1f, Vector3.one * 0.9f, 0.35f);
        private AnimRoutineConfigVector3 popInConfig = new AnimRoutineConfigVector3(Vector3.one * 0.9f, Vector3.one * 1.1f, 0.35f);
        /// <summary>
        /// ResetOriginalScaleAnimation replaces the zero start with the current scale, so the
        /// return to 1 begins wherever the pulse was stopped.
        /// </summary>
        private AnimRoutineConfigVector3 resetConfig = new AnimRoutineConfigVector3(Vector3.zero, Vector3.one, 0.35f);
        
        private Coroutine popAnimation;
        public bool isRevealReelSlot;
        
        protected override void OnTriggerEnds()
        {
            // A symbol left tinted, meaning any colour other than white, is set focused again once
            // its trigger ends.
            if(slotSymbol.color != Color.white)
                SetFocused(true, true);
        }
        
        public override void Expect()
        {
            popAnimation = StartCoroutine(PopAnimation());
        }

        public void EndExpectation()
        {
            StopPopAnimation();
            StartCoroutine(ResetOriginalScaleAnimation());
        }

        private IEnumerator PopAnimation()
        {
            yield return CoroutineUtility.ScaleTo(popInStartConfig, SlotSymbol.transform, new Interpolator(QuavoVia.Easing.EaseStyle.QuartEaseOut), null, UpdateResult);

            // This loop never ends on its own; only StopPopAnimation stops it.
            while (true)
            {
                yield return CoroutineUtility.ScaleTo(popOutConfig, SlotSymbol.transform, new Interpolator(QuavoVia.Easing.EaseStyle.QuartEaseInOut), null, UpdateResult);
                yield return CoroutineUtility.ScaleTo(popInConfig, SlotSymbol.transform, new Interpolator(QuavoVia.Easing.EaseStyle.QuartEaseOut), null, UpdateResult);
            }
        }
        
        private IEnumerator ResetOriginalScaleAnimation()
        {
            resetConfig.Start = SlotSymbol.transform.localScale;
            yield return CoroutineUtility.ScaleTo(resetConfig, SlotSymbol.transform, new Interpolator(QuavoVia.Easing.EaseStyle.Linear), null, UpdateResult);
        }
        
        private void UpdateResult(UpdateResult<Vector3> result)
        {
            SlotSymbol.transform.localScale = result.value;
        }

        private void StopPopAnimation()
        {
            if (popAnimation != null)
            {
                StopCoroutine(popAnimation);
            }
        }

        /// <summary>
        /// Each forwarding method below needs slotSymbol to be an RTR_GridSlotSymbol. Otherwise the
        /// "as" cast yields null and the call throws.
        /// </summary>
        internal void PlayWinAnimation()
        {
            (slotSymbol as RTR_GridSlotSymbol).TriggerWinAnim();
        }

        public void UpdateFinalSpirte()
        {
            (slotSymbol as RTR_GridSlotSymbol).UpdateASprite();
        }

        public void ToggleTheSprite(bool toggle)
        {
            (slotSymbol as RTR_GridSlotSymbol).ToggleSprite(toggle);
        }

        public void RandomSprite(Sprite sprite)
        {
            (slotSymbol as RTR_GridSlotSymbol).UpdateRandomSprite(sprite);
        }

        public void ToggleDuplicateReel(bool toggle)
        {
            (slotSymbol as RTR_GridSlotSymbol).ReelMoveStatus(toggle);
        }

    }
}

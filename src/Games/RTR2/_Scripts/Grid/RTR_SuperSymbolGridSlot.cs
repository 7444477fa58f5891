/*
 * Grid slot for super symbols that sets its visibility before the base appear and hide run. It
 * exposes a reusable WaitWhile that coroutines can yield on until isTriggering clears.
 */
using UnityEngine;

namespace Games.RTR2._Scripts.Grid
{
    public class RTR_SuperSymbolGridSlot : AbstractGridSlot
    {
        public WaitWhile WaitWhileIsTriggering { get; private set; }
        
        protected override void Awake()
        {
            WaitWhileIsTriggering = new WaitWhile(() => isTriggering);
            
            base.Awake();
        }

        public override void Appear(bool immediate = false)
        {
            SetVisible(true, true);
            base.Appear(immediate);
        }
        
        public override void Hide()
        {
            SetVisible(false, true);
            base.Hide();
        }
    }
}

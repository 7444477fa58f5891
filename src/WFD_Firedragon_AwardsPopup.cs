/*
 * Popup variant that ignores any cash value passed to it.
 */
using _Core._Scripts;
using UnityEngine;
using Object = UnityEngine.Object;

public class WFD_Firedragon_AwardsPopup : AbstractPopup
{
    protected override void SetCashValue(string cash)
    {
        
    }
}

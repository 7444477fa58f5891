/*
 * Base contract for win-line effects that play on a set of slots and can be interrupted.
 */
using UnityEngine;

public abstract class WinlineModuleBase : MonoBehaviour
{
    public abstract void Animate(GridSlot[] slots, WinlineData winline);
    public abstract void Interrupt();
}

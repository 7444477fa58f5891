using Games.RTR2._Scripts.Grid;
using UnityEngine;

namespace Games.RTR2._Scripts {
/// <summary>
/// While the grid stays idle, plays an idle-break animation on one random slot every
/// idleBreakInterval seconds.
/// </summary>
public class RTR_GridIdleBreakController : MonoBehaviour
{
    [SerializeField] private RTR_Grid grid;
    [SerializeField] private float idleBreakInterval = 5f;
    private float idleBreakTimer = 5f;
    private bool isTimerRunning = true;

    private void Start()
    {
        grid.EvtStateChanged += GridOnEvtStateChanged;
    }

    private void GridOnEvtStateChanged(global::Grid.OldModularGrid.GridState current, global::Grid.OldModularGrid.GridState last)
    {
        // Only a change into None (idle) restarts the countdown. Every other state event, including a
        // repeated None, stops it.
        if (current != last && current == global::Grid.OldModularGrid.GridState.None)
        {
            idleBreakTimer = idleBreakInterval;
            isTimerRunning = true;
        }
        else
        {
            isTimerRunning = false;
        }
    }

    private void Update()
    {
        if (!isTimerRunning)
            return;
        
        idleBreakTimer -= Time.deltaTime;
        if (idleBreakTimer <= 0f)
        {
            TriggerIdleBreak();
            idleBreakTimer = idleBreakInterval;
        }
        
    }

    private void TriggerIdleBreak()
    {
        // Randomly select a slot to trigger the idle break animation
        int randomIndex = Random.Range(0, grid.Slots.Count);
        (grid.Slots[randomIndex].SlotSymbol as RTR_GridSlotSymbol).TriggerIdleBreakAnimation();
    }
}
}

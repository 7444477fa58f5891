/*
 * Holds the inspector-set grid slot indices that one super symbol overlay covers.
 */
using UnityEngine;
using UnityEngine.Events;

public class SuperSymbolGridSlot : MonoBehaviour
{
    [Header("Grid Group")]
    [SerializeField] private int[] gridSlotGroupIndex;

    public int[] GetGridIndexGroup()
    {
        return gridSlotGroupIndex;
    }
}

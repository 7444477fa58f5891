/*
 * An empty component that adds no fields or behaviour to MonoBehaviour.
 */
using UnityEngine;

namespace Slot.ELNEVIA
{
    public class FG2Slot_CollectorInfoPanel : MonoBehaviour
    {
    }
}

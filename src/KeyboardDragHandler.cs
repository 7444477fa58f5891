/*
 * Swallows drag events on this object with an empty handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class KeyboardDragHandler : MonoBehaviour, IDragHandler
{

    public void OnDrag(PointerEventData eventData)
    {
    }

}

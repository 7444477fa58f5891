/*
 * Raises onClick when Unity sends OnMouseDown for a click on this object's collider.
 */
using UnityEngine;
using UnityEngine.Events;


public class SimpleColliderClicker : MonoBehaviour
{
    [SerializeField]
    public UnityEvent onClick;

    private void OnMouseDown()
    {
        onClick?.Invoke();
    }
}

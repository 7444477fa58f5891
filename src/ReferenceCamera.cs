/*
 * Disables its camera at Start unless stayActive is set; Reset picks the camera on this object.
 */
using UnityEngine;

public class ReferenceCamera : MonoBehaviour
{
    [SerializeField] private Camera cam;
    [SerializeField] private bool stayActive;

    void Reset()
    {
        cam = GetComponent<Camera>();
    }


    void Start()
    {
        if (!stayActive)
            cam.enabled = false;
    }

}

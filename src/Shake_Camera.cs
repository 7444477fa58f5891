/*
 * Forwards shake requests to one CameraShakeMatrixBehaviour found in the scene, held in a static
 * field that all instances share. The search runs in Awake and again in Shake whenever the
 * reference is empty. When no such behaviour exists, nothing happens.
 */
using UnityEngine;

//-----------------------------------------------------------------

public class Shake_Camera : MonoBehaviour
{
    //-----------------------------------------------------------------

    public float duration = 0.5F;
    public float strength = 0.2F;
    public bool ignorePrevious;
    
    //-----------------------------------------------------------------

    private void Awake()
    {
        // Only an instance that wakes while the shared reference is empty searches; the rest reuse
        // it.
        if (cameraShakeMaxtrix == null)
        {
            cameraShakeMaxtrix = FindObjectOfType<CameraShakeMatrixBehaviour>();
        }
    }

    //-----------------------------------------------------------------

    public void Shake()
    {
        if (cameraShakeMaxtrix == null)
        {
            cameraShakeMaxtrix = FindObjectOfType<CameraShakeMatrixBehaviour>();
        }
        cameraShakeMaxtrix?.Shake(strength, duration, ignorePrevious);
    }

    //-----------------------------------------------------------------

    private static CameraShakeMatrixBehaviour cameraShakeMaxtrix;

    //-----------------------------------------------------------------

    private void OnDestroy()
    {
        // Destroying any instance clears the shared reference, so the next Awake or Shake searches again.
        cameraShakeMaxtrix = null;
    }
}

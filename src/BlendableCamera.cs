using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Armazena uma referência de qualquer câmera que possa ser blendada, ou seja, que possa fazer uma transição suave com outras câmeras.
/// Adicione este componente nas câmeras que podem ser blendadas entre si.
/// </summary>
[RequireComponent(typeof(Camera))]
public class BlendableCamera : MonoBehaviour
{
    public bool disableCameraOnAwake = true;
    /// <summary>
    /// This list is static, so it is shared by every instance.
    /// </summary>
    public static readonly List<Camera> blendableCameras = new List<Camera>();

    void Awake()
    {
        var cam = GetComponent<Camera>();

        if (disableCameraOnAwake)
        {
            // The camera is disabled so it does not render until a transition enables it.
            cam.enabled = false;
        }

        AddToBlendableList();
    }

    /// <summary>
    /// Caso o script desta câmera esteja desabilitado no Awake, chame este método para adicionar manualmente a esta câmera na lista de blendableCameras.
    /// </summary>
    public void AddToBlendableList()
    {
        var cam = GetComponent<Camera>();

        // Cameras are never added twice.
        if (blendableCameras.Contains(cam))
        {
            return;
        }

        blendableCameras.Add(cam);
    }
    
    private void OnDestroy()
    {
        // Destroying a BlendableCamera removes only its own camera from the shared list.
        blendableCameras.Remove(GetComponent<Camera>());
    }
}

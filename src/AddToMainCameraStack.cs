using UnityEngine;

/// <summary>
/// Adiciona esta câmera na pilha de overlays da câmera principal do jogo.
/// Este componente deve ser usado somente em câmeras do tipo Overlay!
/// </summary>
[RequireComponent(typeof(Camera))]
public class AddToMainCameraStack : MonoBehaviour
{
    [SerializeField] private int customIndex;
    [SerializeField] private bool useCustomIndex;

    Camera m_Camera;

    void Awake()
    {
        m_Camera = GetComponent<Camera>();
    }
    
    /// <summary>
    /// This runs in Start, so it comes after every Awake in the scene.
    /// </summary>
    void Start()
    {
        // Without a custom index the camera is passed int.MaxValue as its position in the main
        // camera stack.
        if (useCustomIndex)
        {
            Singleton<GameCameraBase>.Instance.AddToStack(m_Camera, customIndex);
        }
        else
        {
            Singleton<GameCameraBase>.Instance.AddToStack(m_Camera, int.MaxValue);
        }
    }
}

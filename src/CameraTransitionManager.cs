using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Este componente faz uma transição (blend) de uma câmera para outra.
/// É necessário conter um componente CameraBlendEffect no objeto.
/// </summary>
[RequireComponent(typeof(CameraBlendEffect))]
public class CameraTransitionManager : MonoBehaviour
{
    private CameraBlendEffect m_CameraBlendEffect;
    private bool disableCameraAfterTransion = true;

    private IEnumerator transitionCoroutine;

    private Camera undercam;
    private Camera topcam;
    private float undercamDepth;
    private float topcamDepth;

    private Action OnTransitionEnded;

    private Material defaultTransitionMaterial;
    public Material customTransitionMaterial;

    private void Awake()
    {
        m_CameraBlendEffect = GetComponent<CameraBlendEffect>();
    }

    /// <summary>
    /// Inicia um blend com uma câmera.
    /// </summary>
    /// <param name="camera">A nova câmera.</param>
    /// <param name="duration">Duração do blend.</param>
    /// <param name="OnTransitionEnded">Callback da câmera quando o blend acabar.</param>
    public void TransitionTo(Camera camera, float duration = 1f, Action OnTransitionEnded = null, bool disableCameraAfterTransion = true, bool updateCandidatesCamera = false)
    {
        if (updateCandidatesCamera)
        {
            m_CameraBlendEffect.UpdateCandidates(true);
        }

        var candidates = m_CameraBlendEffect.orderedCandidateCameras;

        topcam = m_CameraBlendEffect.GetEnabledCandidateCam(0);

        // Returns with nothing changed when there are fewer than two candidates or the camera is
        // already on top.
        if (candidates.Count < 2 || topcam == camera)
        {
            return;
        }

        // Saved here so EndTransition can restore it after a custom material was used.
        if (transitionCoroutine != null)
        {
            StopCoroutine(transitionCoroutine);
            transitionCoroutine = null;
        }
        else
        {
            defaultTransitionMaterial = m_CameraBlendEffect.material;
        }

        if (customTransitionMaterial != null)
        {
            m_CameraBlendEffect.material = customTransitionMaterial;
        }

        // The depths are saved before any swap. EndTransition uses them for the final swap.
        topcamDepth = topcam.depth;
        undercam = camera;
        undercamDepth = undercam.depth;

        var candidateToReplace = m_CameraBlendEffect.GetEnabledCandidateCam(1);
        // If top is 10, the second enabled camera is 9 and the new camera is 3, the new camera
        // gets 9 and the other gets 3.
        if (candidateToReplace != null)
        {
            // Troca a câmera que está depois da câmera principal por esta câmera com maior profundidade.
            float candidateToReplaceDepth = candidateToReplace.depth;
            candidateToReplace.depth = undercamDepth;
            undercam.depth = candidateToReplaceDepth;
        }

        this.disableCameraAfterTransion = disableCameraAfterTransion;

        m_CameraBlendEffect.SetBlendByReference(undercam, topcam);

        this.OnTransitionEnded = OnTransitionEnded;

        transitionCoroutine = BlendTransitionRoutine(duration);

        StartCoroutine(transitionCoroutine);
    }

    /// <summary>
    /// Inicia uma transição com uma câmera.
    /// </summary>
    /// <param name="cameraName">Nome da câmera.</param>
    /// <param name="duration">Duração do blend.</param>
    /// <param name="OnTransitionEnded">Callback da câmera quando o blend acabar.</param>
    public void TransitionTo(string cameraName, float duration = 1f, Action OnTransitionEnded = null, bool disableCameraAfterTransion = true, bool updateCandidatesCamera = false)
    {
        // An unknown name throws KeyNotFoundException.
        TransitionTo(m_CameraBlendEffect.candidateCamerasDict[cameraName], duration, OnTransitionEnded, disableCameraAfterTransion, updateCandidatesCamera);
    }

    /// <summary>
    /// Para uma coroutine de blend, se houver alguma sendo executada.
    /// </summary>
    public void EndTransition()
    {
        // Can be called early to cut a transition short. The cleanup is the same either way.
        if (transitionCoroutine != null)
        {
            StopCoroutine(transitionCoroutine);
            transitionCoroutine = null;
        }

        if (undercam != null && topcam != null)
        {
            // The new camera takes the old top depth and the old top takes the new camera's
            // original depth. With top 10 and new 3, the result is 10 and 3.
            undercam.depth = topcamDepth;
            topcam.depth = undercamDepth;

            if (disableCameraAfterTransion)
            {
                topcam.enabled = false;
            }
        }

        m_CameraBlendEffect.ReorderCandidates();
        // Set before DisableProcessing, so the render callbacks stop skipping only after a later
        // non-zero value.
        m_CameraBlendEffect.blendAmount = 0f;
        m_CameraBlendEffect.DisableProcessing();
        m_CameraBlendEffect.material = defaultTransitionMaterial;
        // Cleared so the next transition uses the default unless a custom material is set again.
        customTransitionMaterial = null;

        OnTransitionEnded?.Invoke();
    }

    /// <summary>
    /// Coroutine responsável pelo blend entre duas câmeras.
    /// </summary>
    private IEnumerator BlendTransitionRoutine(float duration)
    {
        m_CameraBlendEffect.EnableProcessing();

        // Enabled here because BlendableCamera may have disabled it in Awake.
        undercam.enabled = true;

        float transition = 0;
        while (transition < 1f)
        {
            // Each frame adds deltaTime / duration. With duration 2 and deltaTime 0.5 this takes 4
            // frames. A duration of 0 makes the step infinite, so the loop ends after one frame.
            transition += Time.deltaTime * (1f / duration);
            m_CameraBlendEffect.blendAmount = transition;
            yield return null;
        }

        EndTransition();
    }
}

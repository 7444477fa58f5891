/*
 * Blends two cameras by sending each into its own render texture and fading the second image over
 * the first. StartCrossFade shows the overlay and raises the next image's alpha along fadeCurve.
 * EndCrossFade must follow it to fade that image back out and hide the overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrossFadeCanvas : MonoBehaviour
{
    [SerializeField]
    private GameObject elementsParent;

    [SerializeField]
    private RawImage currentCameraOutput;

    [SerializeField]
    private RawImage nextCameraOutput;

    [SerializeField]
    private RenderTexture currentCameraRender;

    [SerializeField]
    private RenderTexture nextCameraRender;

    [SerializeField]
    private AnimationCurve fadeCurve;

    public void StartCrossFade(Camera current, Camera target, float duration)
    {
        elementsParent.SetActive(true);

        current.targetTexture = currentCameraRender;
        target.targetTexture = nextCameraRender;

        currentCameraOutput.color = Color.white;

        StartCoroutine(CoroutineUtility.CurveRoutine(duration, fadeCurve, (t, v) =>
        {
            nextCameraOutput.color = new Color(1, 1, 1, v);
        }));
    }

    public void EndCrossFade(System.Action onFadeEnd)
    {
        currentCameraOutput.color = Color.clear;

        // The fade-out always lasts one second, whatever duration StartCrossFade was given, and
        // uses 1 - v so alpha falls as the curve rises; onFadeEnd runs before the overlay is
        // hidden.
        StartCoroutine(CoroutineUtility.CurveRoutine(1, fadeCurve, (t, v) =>
        {
            nextCameraOutput.color = new Color(1, 1, 1, 1 - v);
        }, () =>
        {
            onFadeEnd.Invoke();
            elementsParent.SetActive(false);
        }));
    }
}

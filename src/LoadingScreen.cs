/*
 * Shows the progress of an Addressables scene load on a bar that can be drawn in three ways, and
 * fades the screen out through a CanvasGroup. Awake measures the bar before anything is drawn.
 * UpdateProgressBar then runs a coroutine that maps download percent onto a sub-range of the bar,
 * starting from the last value drawn. SetFillAmount is the one place that draws the bar and
 * records its value. FadeOut is meant to be yielded by the caller.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using _Core._Scripts.Utility;
using UnityEngine.ResourceManagement.ResourceProviders;

public class LoadingScreen : MonoBehaviour
{
    /// <summary>
    /// FillAmount fills image 0. RectExpansion widens the bar rect. FilledRect fills end-cap images
    /// 1 and 3 and then widens the rect.
    /// </summary>
    public enum LoadingMode { FillAmount, RectExpansion, FilledRect }

    #region Variables
    #region References

    [Header("Loadiing Bar")]
    [SerializeField] private LoadingMode mode;
    [SerializeField] private RectTransform loadingBarRect;
    [SerializeField] private Sprite loadingBarEdge;
    [SerializeField] private Image[] loadingBarImages;

    [Header("Fade Sequence")]
    [SerializeField] private CanvasGroup group;

    #endregion

    #region Settings

    [SerializeField] private float fadeDuration;

    #endregion

    #region Current State

    private float halfCircleFillAmount;
    private float defaultBarWidth;
    private float loadingBarFillAmount;

    private Coroutine routine;

    #endregion
    #endregion

    #region Unity Methods

    private void Awake()
    {
        // This is the share of the full bar width taken by one edge sprite; an edge 20 wide on a
        // bar 400 wide gives 0.05. It must be set before SetFillAmount, because FilledRect divides
        // by it.
        halfCircleFillAmount = loadingBarEdge.rect.width / loadingBarRect.sizeDelta.x;
        defaultBarWidth = loadingBarRect.sizeDelta.x;

        SetFillAmount(0);
    }

    #endregion

    #region Main Methods

    /// <summary>
    /// Each frame maps download percent 0..1 onto start..end, so a call covering 0.2 to 0.6 shows
    /// 0.4 at 50 percent.
    /// </summary>
    private IEnumerator UpdateBar(AsyncOperationHandle<SceneInstance> operation, float start, float end)
    {
        DownloadStatus status = operation.GetDownloadStatus();

        while (status.Percent < 1)
        {
            SetFillAmount(Mathf.Lerp(start, end, status.Percent));
            yield return YieldInstructionUtility.WaitForEndOfFrame;
            status = operation.GetDownloadStatus();
        }

        // The loop exits before drawing a percent of 1, so the end value is set explicitly.
        SetFillAmount(end);
    }

    public void SetFillAmount(float value)
    {
        // Image 0 is visible only in FillAmount mode, and every other image only in the other two
        // modes.
        loadingBarImages[0].enabled = mode == LoadingMode.FillAmount;
        for (int i = 1; i < loadingBarImages.Length; i++)
        {
            loadingBarImages[i].enabled = mode != LoadingMode.FillAmount;
        }

        switch (mode)
        {
            case LoadingMode.FillAmount:
                loadingBarImages[0].fillAmount = value;
                break;
            case LoadingMode.RectExpansion:
                Vector2 size = loadingBarRect.sizeDelta;
                // The narrowest width is two edge widths, which is shown at 0.
                size.x = Mathf.Lerp(loadingBarEdge.rect.width * 2, defaultBarWidth, value);
                loadingBarRect.sizeDelta = size;
                break;
            case LoadingMode.FilledRect:
                // With h = 0.05 and value 0.55: image 1 gets 11 and image 3 gets 10, both clamped
                // to full; rectValue is (0.55 - 0.1) / 0.9 = 0.5. Below 2h, Lerp clamps the
                // negative t, so the bar stays at its narrowest. This mode needs at least four
                // images.
                loadingBarImages[1].fillAmount = value / halfCircleFillAmount;
                loadingBarImages[3].fillAmount = (value - halfCircleFillAmount) / halfCircleFillAmount;
                size = loadingBarRect.sizeDelta;
                float rectValue = (value - halfCircleFillAmount * 2) / (1f - halfCircleFillAmount * 2);
                size.x = Mathf.Lerp(loadingBarEdge.rect.width * 2, defaultBarWidth, rectValue);
                loadingBarRect.sizeDelta = size;
                break;
        }

        loadingBarFillAmount = value;
    }

    public void UpdateProgressBar(AsyncOperationHandle<SceneInstance> operation, float value)
    {
        // Starting from the last drawn value lets successive calls continue from where the bar is
        // rather than jumping back.
        float lastFillAmount = loadingBarFillAmount;

        // The previous coroutine is stopped so that two loops never draw the bar at once.
        if (routine != null) StopCoroutine(routine);
        routine = StartCoroutine(UpdateBar(operation, lastFillAmount, value));
    }

    public IEnumerator FadeOut()
    {
        yield return StartCoroutine(CoroutineUtility.CurveRoutine(fadeDuration, (t, v) =>
        {
            // Alpha is one minus the curve value, so the group fades as the curve rises.
            group.alpha = 1f - v;
        }));
    }
    #endregion
}

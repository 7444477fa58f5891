using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// One column of the main game reels, the counterpart of LuckyLeaseReel. A spin bounces the
/// strip with the container's easing, scrolls it with wrap-around for the reel's spin time, then
/// lands the container's stop points for this column on the landing rows and reports to the
/// container. A stop asked by the player lands at once.
/// </summary>
public class Reel : MonoBehaviour
{
    private const float BounceHeight = 0.2f;
    private const float BounceTime = 0.2f;

    [SerializeField] private int reelIndex;
    [SerializeField] private ReelContainer reelContainer;
    [SerializeField] private Transform strip;
    [SerializeField] private List<SpriteRenderer> landingRows;
    [SerializeField] private float wrapHeight = 2.8f;

    public ReelData currentReelData;
    public IndiviualReel indiviualReelData;

    private Ease bounceEase = Ease.InBack;
    private Vector3 restPosition;
    private bool spinning;
    private bool stopRequested;
    private bool stoppedByUser;
    private Coroutine spinRoutine;

    /// <summary>
    /// True from the start of a spin until the reel has landed.
    /// </summary>
    public bool IsReelSpinningStatus { get; private set; }

    private void Awake()
    {
        restPosition = strip.localPosition;
    }

    public bool isReelSpinning()
    {
        return spinning;
    }

    public void ManualStopByUser(bool byUser)
    {
        stoppedByUser = byUser;
    }

    /// <summary>
    /// Takes a BounceEasing value; unknown values keep the last easing.
    /// </summary>
    public void SetEasing(int easing)
    {
        switch ((BounceEasing)easing)
        {
            case BounceEasing.EaseInBack: bounceEase = Ease.InBack; break;
            case BounceEasing.EaseInBounce: bounceEase = Ease.InBounce; break;
            case BounceEasing.EaseInOutBack: bounceEase = Ease.InOutBack; break;
            case BounceEasing.EaseOutBack: bounceEase = Ease.OutBack; break;
            case BounceEasing.EaseOutBounce: bounceEase = Ease.OutBounce; break;
        }
    }

    public void StartReelSpin()
    {
        if (spinning)
        {
            return;
        }

        spinning = true;
        IsReelSpinningStatus = true;
        stopRequested = false;
        spinRoutine = StartCoroutine(SpinRoutine());
    }

    /// <summary>
    /// Ends the scroll; the reel lands on its next frame. Does nothing when not spinning.
    /// </summary>
    public void StopTheWheel()
    {
        if (spinning)
        {
            stopRequested = true;
        }
    }

    /// <summary>
    /// Lands the reel now, without finishing the scroll.
    /// </summary>
    public void ForceStop()
    {
        if (!spinning)
        {
            return;
        }

        if (spinRoutine != null)
        {
            StopCoroutine(spinRoutine);
        }
        strip.DOKill();
        Land();
    }

    private IEnumerator SpinRoutine()
    {
        yield return strip.DOLocalMoveY(restPosition.y + BounceHeight, BounceTime).SetEase(bounceEase).WaitForCompletion();

        float spentTime = 0f;
        float spinTime = indiviualReelData.ReelSpinTime - BounceTime;
        while (spentTime < spinTime && !stopRequested)
        {
            strip.Translate(currentReelData.ReelMovingSpeed * Time.deltaTime * Vector3.down);
            // Past one strip height below rest the strip goes back up by that height, keeping its
            // overshoot, so the symbols keep their spacing.
            if (strip.localPosition.y < restPosition.y - wrapHeight)
            {
                strip.localPosition += Vector3.up * wrapHeight;
            }
            spentTime += Time.deltaTime;
            yield return null;
        }

        Land();
    }

    /// <summary>
    /// Row r shows the container's stop point of row r for this column. A stop point of -1 (no
    /// matching slot symbol) keeps the row's sprite.
    /// </summary>
    private void Land()
    {
        strip.localPosition = restPosition;
        var stopPoints = new[] { reelContainer.stopPointsRow1, reelContainer.stopPointsRow2, reelContainer.stopPointsRow3 };
        for (int row = 0; row < landingRows.Count && row < stopPoints.Length; row++)
        {
            int symbolIndex = stopPoints[row][reelIndex];
            if (symbolIndex >= 0)
            {
                landingRows[row].sprite = currentReelData.GetSymbolSprite((SlotSymbols)symbolIndex);
            }
        }

        spinning = false;
        IsReelSpinningStatus = false;
        spinRoutine = null;
        StateManagement.Instance?.SetStopReel();
        if (!stoppedByUser)
        {
            reelContainer.CheckForAllReelSpinStatus();
        }
        reelContainer.CheckForAllReelSpinStatusForWinlines();
    }
}

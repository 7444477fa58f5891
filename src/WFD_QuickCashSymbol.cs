/*
 * Shows one cash-grid cell as a Spine animation plus a text label. SetSymbolData restarts a
 * coroutine that stores the type and amount and plays the matching reveal or static animation at
 * once. It writes the label one second later. Hide parks the cell off-screen and marks it hidden
 * so the grid can drop it back in. Showing a label also plays the type's win animation, and
 * SetMultipliedValue rescales the stored amount when a multiplier zap lands.
 */
using System.Collections;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WFD_QuickCashSymbol : MonoBehaviour
{
    [SerializeField] private SkeletonGraphic symbolSpineAnimation;
    [SerializeField] private Image symbolImage;
    [SerializeField] private SymbolType symbolType;
    [SerializeField] public TextMeshProUGUI symbolText;
    [SerializeField] private RectTransform symbolRectTransform;

    [Space(5)]
    [Header("Spine Animations")]
    [SpineAnimation] [SerializeField] private string goldReveal;
    [SpineAnimation] [SerializeField] private string goldToRedReveal;
    [SpineAnimation] [SerializeField] private string goldToGreenReveal;
    [SpineAnimation] [SerializeField] private string goldToBlueReveal;
    [SpineAnimation] [SerializeField] private string goldStatic;
    [SpineAnimation] [SerializeField] private string redStatic;
    [SpineAnimation] [SerializeField] private string greenStatic;
    [SpineAnimation] [SerializeField] private string blueStatic;
    [SpineAnimation] [SerializeField] private string goldWin;
    [SpineAnimation] [SerializeField] private string redWin;
    [SpineAnimation] [SerializeField] private string greenWin;
    [SpineAnimation] [SerializeField] private string blueWin;
    [SpineAnimation] [SerializeField] private string redCascade;
    [SpineAnimation] [SerializeField] private string greenCascade;
    [SpineAnimation] [SerializeField] private string blueCascade;
    [SpineAnimation] [SerializeField] private string goldCascade;
    
    
    private int symbolAmount;
    public SymbolType SymbolType => symbolType;
    public int SymbolAmount => symbolAmount;
    public bool CanStick => canStick;
    public bool IsHidden => isHidden;
    private string spineAnimationToPlay;
    private string staticSpineAnimationToPlay;
    private bool isHidden = false;
    /// <summary>
    /// Passed to AddAnimation, so the static loop is queued to begin 1.25 seconds into the reveal.
    /// </summary>
    private const float REVEAL_DELAY = 1.25f;
    private void SetSymbolImage(SymbolType symbolType, bool canReveal)
    {
        this.symbolType = symbolType;
        // Clearing tracks first drops any animation queued by an earlier call, so an old static
        // loop cannot follow the new reveal.
        symbolSpineAnimation.AnimationState.ClearTracks();
        switch (symbolType)
        {
            case SymbolType.RED:
                spineAnimationToPlay = goldToRedReveal;
                staticSpineAnimationToPlay = redStatic;
                break;
            case SymbolType.GREEN:
                spineAnimationToPlay = goldToGreenReveal;
                staticSpineAnimationToPlay = greenStatic;
                break;
            case SymbolType.BLUE:
                spineAnimationToPlay = goldToBlueReveal;
                staticSpineAnimationToPlay = blueStatic;
                break;
            case SymbolType.GOLD:
                spineAnimationToPlay = goldReveal;
                staticSpineAnimationToPlay = goldStatic;
                break;

        }


        if (canReveal)
        {
            symbolSpineAnimation.Skeleton.SetToSetupPose();
            symbolSpineAnimation.AnimationState.SetAnimation(0, spineAnimationToPlay, false);
            symbolSpineAnimation.AnimationState.AddAnimation(0, staticSpineAnimationToPlay, true, REVEAL_DELAY);
        }
        else
        {
            symbolSpineAnimation.Skeleton.SetToSetupPose();
            symbolSpineAnimation.AnimationState.SetAnimation(0, staticSpineAnimationToPlay, true);
        }

        // Updating with zero time and running LateUpdate applies the new pose in this frame
        // instead of the next.
        symbolSpineAnimation.Update(0);
        symbolSpineAnimation.LateUpdate();
    }

    #region Setters

    public void Hide()
    {
        // Moving the anchor far up places the cell out of view; the grid later tweens it back to
        // its row.
        symbolRectTransform.anchoredPosition = new Vector2(symbolRectTransform.anchoredPosition.x, 1000);
        // Stopping the pending data routine keeps a delayed label from reappearing on a hidden
        // cell.
        if (setSymbolDataRoutine != null)
        {
            StopCoroutine(setSymbolDataRoutine);
            setSymbolDataRoutine = null;
        }
        canStick = false;
        SetHiddenStatus(true);
        SetText(0);
    }

    public void SetHiddenStatus(bool value)
    {
        isHidden = value;
    }
    /// <summary>
    /// Calling again within the one-second wait replaces the pending label, so only the latest
    /// amount is written.
    /// </summary>
    public void SetSymbolData(SymbolType symbolType = SymbolType.GOLD, int amount = 0, bool canReveal = false, bool isMultiplier = false,  float delay = 0f)
    {
        if (setSymbolDataRoutine != null)
            StopCoroutine(setSymbolDataRoutine);
        setSymbolDataRoutine = StartCoroutine(ISetSymbolData(symbolType, amount, canReveal, isMultiplier));
    }

    private Coroutine setSymbolDataRoutine;
    
    private bool canStick = true;
    private IEnumerator ISetSymbolData(SymbolType symbolType = SymbolType.GOLD, int amount = 0, bool canReveal = false, bool isMultiplier = false,  float delay = 0f)
    {
        this.symbolType = symbolType;
        // The amount is stored at once, so SymbolAmount is current before the label appears.
        symbolAmount = amount;
        canStick = true;
        SetSymbolImage(symbolType, canReveal);
        yield return new WaitForSeconds(1f);
        SetText(amount, isMultiplier);
    }

    
    /// <summary>
    /// Scales the amount from the last SetText call and shows it as cash, never with the X suffix.
    /// </summary>
    public void SetMultipliedValue(int multiplier)
    {
        SetText(multiplier*symbolAmount);
    }

    
    private void SetText(int amount, bool isMultiplier = false)
    {
        Debug.Log("SetText: "+amount+"isMultiplier "+isMultiplier);
        symbolAmount = amount;
        // Amounts of zero or one show no label and skip the win animation, so a multiplier of 1
        // shows nothing.
        if (amount <= 1)
        {
            symbolText.text = string.Empty;
            symbolText.gameObject.SetActive(false);
            return;
        }

        SetWinAnim();
        symbolText.gameObject.SetActive(true);
        // Multipliers read as the number followed by X; other amounts go through the cash
        // formatter.
        symbolText.text = !isMultiplier? PulltabsUtility.FormatCash(amount, false): (amount)+"X";
        
    }
    #endregion
    
    /// <summary>
    /// Plays the gold static pose once, without looping.
    /// </summary>
    public void ResetSpine()
    {
        symbolSpineAnimation.AnimationState.SetAnimation(0, goldStatic, false);
    }
    /// <summary>
    /// Picks the win clip for the current type; any type other than the four listed keeps the
    /// previous clip name.
    /// </summary>
    private void SetWinAnim()
    {
        switch (symbolType)
        {
            case SymbolType.RED:
                spineAnimationToPlay = redWin;
                break;
            case SymbolType.GREEN:
                spineAnimationToPlay = greenWin ;
                break;
            case SymbolType.BLUE:
                spineAnimationToPlay = blueWin ;
                break;
            case SymbolType.GOLD:
                spineAnimationToPlay = goldWin;
                break;
        }
        
        symbolSpineAnimation.AnimationState.SetAnimation(0, spineAnimationToPlay, false);
        symbolSpineAnimation.Update(0);
        symbolSpineAnimation.LateUpdate();
    }
    /// <summary>
    /// Uses the same per-type choice as the win animation, with the cascade clips.
    /// </summary>
    public void SetCascadeAnim()
    {
        switch (symbolType)
        {
            case SymbolType.RED:
                spineAnimationToPlay = redCascade;
                break;
            case SymbolType.GREEN:
                spineAnimationToPlay = greenCascade ;
                break;
            case SymbolType.BLUE:
                spineAnimationToPlay = blueCascade ;
                break;
            case SymbolType.GOLD:
                spineAnimationToPlay = goldCascade;
                break;
        }
        
        symbolSpineAnimation.AnimationState.SetAnimation(0, spineAnimationToPlay, false);
        symbolSpineAnimation.Update(0);
        symbolSpineAnimation.LateUpdate();
    }
}

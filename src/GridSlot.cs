/*
 * Adds slot visuals on top of the base sprite slot: a trigger effect shown for two seconds, a
 * winline frame whose alpha resets with the animation and that follows the slot's sorting order,
 * and curve-driven scaling. Landing callbacks go to the grid fetched from the game controller in
 * Start, so they rely on Start having run.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuavoVia.Pool;
using UnityEngine;
using _Core._Scripts.Utility;

//Extends the base slot. Custom anims and visuals can be added or modified from here
public class GridSlot : SpriteAbstractGridSlot
{

    [SerializeField] protected GridWinlineFrame winlineFrame;
    [SerializeField] private GameObject triggerVfx;
    private Coroutine vfxRoutine;

    [HideInInspector] public SymbolType savedSymbol;

    public GridSlotSymbol SlotSymbol
    {
        get => slotSymbol as GridSlotSymbol;
    }

    public Animator Anim => (slotSymbol as GridSlotSymbol).Animator;

    //Alias to gamecontroller
    protected GameController gameController => AbstractGameController.InstanceAs<GameController>();

    public BaseGrid grid;

    protected virtual void Start()
    {

        if( triggerVfx )
        {
            // Starts hidden; TriggerVfx_Routine turns it on for two seconds.
            triggerVfx.SetActive(false);
        }

        grid = this.gameController.GetGrid<BaseGrid>();
    }

    private IEnumerator TriggerVfx_Routine()
    {
        if (triggerVfx)
        {
            triggerVfx.SetActive(true);
        }
        yield return YieldInstructionUtility.RequestWaitForSeconds(2f);
        if (triggerVfx)
        {
            triggerVfx.SetActive(false);
        }
    }

    public override void Trigger()
    {
        // A retrigger stops the running routine and hides the effect first, so the two-second
        // window restarts and the earlier routine cannot switch the new effect off early.
        if (vfxRoutine != null)
        {
            StopCoroutine(vfxRoutine);
            if (triggerVfx)
            {
                triggerVfx.GetComponent<ParticleSystem>().Stop();
                triggerVfx.SetActive(false);
            }
        }
        vfxRoutine = StartCoroutine( TriggerVfx_Routine() );
        base.Trigger();
    }

    public override void ResetAnimation()
    {
        base.ResetAnimation();
        if (winlineFrame)
        {
            winlineFrame.SetElementsAlpha(0);
        }
    }

    public virtual void SaveCurrentSymbol()
    {
        savedSymbol = slotSymbol.Symbol;
    }

    public virtual GridWinlineFrame GetWinlineFrame(WinlineData winline, Vector2Int winlineDirection)
    {
        // Ignores both arguments and returns the slot's single frame.
        return winlineFrame;
    }

    public override void SetSortingOrder(int sortingOrder)
    {
        base.SetSortingOrder(sortingOrder);
        winlineFrame?.SetSortingOrder(sortingOrder);
    }

    #region Callback Methods

    protected override void OnSymbolLandsOnExpectationEndInternal()
    {
        // Expectation landings pass true and plain appear endings pass false, so the grid can tell
        // them apart.
        grid.OnSymbolLandedOnGrid(this, true);
    }

    protected override void OnAppearEndsInternal()
    {
        grid.OnSymbolLandedOnGrid(this, false);
    }

    #endregion

    #region Visuals & Animations

    public override void ToggleMaskInteractions(SpriteMaskInteraction newInteraction)
    {
        base.ToggleMaskInteractions(newInteraction);
        // Child sprites get the same setting; GetComponentsInChildren skips inactive children by
        // default.
        foreach (var sprite in GetComponentsInChildren<SpriteRenderer>())
            sprite.maskInteraction = newInteraction;
    }

    public virtual void AnimatedScaling(AnimationCurve curve, System.Action endAction = null, float speedMultiplier = 1)
    {
        StartCoroutine(AnimatedScaling_Routine(curve, endAction, null, speedMultiplier));
    }

	/// <summary>
	/// Multiplies the starting scale by the curve value at the scaled time until the last key's
	/// time, then snaps to start scale times the last key's value and calls endAction. With
	/// speedMultiplier 2, a curve ending at 0.5 s finishes in about 0.25 s.
	/// </summary>
	protected virtual IEnumerator AnimatedScaling_Routine(AnimationCurve curve, System.Action endAction, Vector3? specificMoveTarget = null, float speedMultiplier = 1)
	{
        var startScale = transform.localScale;
        var finalScale = startScale * curve[curve.length - 1].value;
        var lastKeyTime  = curve[curve.length - 1].time;
        var timer = 0f;

        while (timer < lastKeyTime)
        {
            transform.localScale = startScale * curve.Evaluate(timer);
            yield return YieldInstructionUtility.WaitForUpdate;
            timer += Time.deltaTime * speedMultiplier;
        }
        transform.localScale = finalScale;

        endAction?.Invoke();
	}

    #endregion
}

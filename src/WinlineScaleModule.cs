/*
 * Pops the symbols of a winning line one after another by scaling each slot along a curve. Animate
 * stores the slots and starts the sequence. The sequence records the first slot's scale as the
 * shared base, then starts one scaling coroutine per slot, spaced by slotDelay. Interrupt uses
 * those stored slots and handles to ease every slot back to the base scale.
 */
using System.Collections;
using UnityEngine;
using _Core._Scripts.Utility;

public class WinlineScaleModule : WinlineModuleBase
{
    [SerializeField] private float startDelay;
    [SerializeField] private float slotDelay;
    [SerializeField] private float scaleDuration;
    [SerializeField] private AnimationCurve scaleCurve;

    private Coroutine coroutine;
    private Coroutine[] subRoutines;
    private GridSlot[] activeSlots;
    private Vector3 defaultSymbolScale;

    private IEnumerator ScaleAnimation(GridSlot[] slots)
    {
        if (startDelay > 0f)
            yield return YieldInstructionUtility.RequestWaitForSeconds(startDelay);

        // The first slot's scale is the base every slot is scaled from and returned to.
        defaultSymbolScale = slots[0].transform.localScale;

        subRoutines = new Coroutine[slots.Length];
        for (int i = 0; i < slots.Length; i++)
        {
            var slotTransform = slots[i].transform;

            subRoutines[i] = StartCoroutine(CoroutineUtility.CurveRoutine(scaleDuration, scaleCurve, (t, v) =>
            {
                // The curve value multiplies the base scale, so a curve peaking at 1.2 enlarges a
                // slot by 20%.
                slotTransform.localScale = defaultSymbolScale * v;
            }));

            // After the last slot the sequence waits a full scaleDuration, so the outer coroutine
            // ends together with the last slot's curve.
            var delay = i + 1 < slots.Length ? slotDelay : scaleDuration;
            if (delay > 0f)
                yield return YieldInstructionUtility.RequestWaitForSeconds(delay);
        }
    }

    public override void Animate(GridSlot[] slots, WinlineData winline)
    {
        activeSlots = slots;
        // Cleared so that an Interrupt during the start delay knows no slot has begun scaling.
        subRoutines = null;
        coroutine = StartCoroutine(ScaleAnimation(slots));
    }

    public override void Interrupt()
    {
        if (coroutine == null)
            return;

        StopCoroutine(coroutine);

        // If interrupted during startDelay, only the outer coroutine stops and no scale is
        // touched.
        if (subRoutines == null)
            return;

        Vector3[] currentScales = new Vector3[activeSlots.Length];

        // Slots that had not started have null handles and are skipped when stopping, but their
        // current scale is still recorded and eased back.
        for (int i = 0; i < subRoutines.Length; i++)
        {
            if (subRoutines[i] != null)
            {
                StopCoroutine(subRoutines[i]);
            }
            if (activeSlots[i] != null)
            {
                currentScales[i] = activeSlots[i].transform.localScale;
            }
        }
        
        // Over 0.1 seconds every slot eases from its captured scale back to the base scale.
        StartCoroutine(CoroutineUtility.CurveRoutine(0.1f, (t, v) =>
        {
            for (int i = 0; i < activeSlots.Length; i++)
            {
                if (activeSlots[i] != null)
                {
                    activeSlots[i].transform.localScale = Vector3.Lerp(currentScales[i], defaultSymbolScale, v);
                }
            }
        }));
    }
}

/*
 * Turns the base manager's focus changes into per-item coroutines: each focus update stops that
 * item's running animation and starts the subclass's AnimateItem for its new state, and clearing
 * focus stops every running one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Scriptable.Events;

public abstract class FocusableItemMangerAnimated : FocusableItemManagerBase
{
    [SerializeField] protected AnimationCurve animationCurveIn, animationCurveOut;
    [SerializeField] protected float animationduration = .25f;
    protected List<IEnumerator> animCoroutines = new List<IEnumerator>();

    protected abstract IEnumerator AnimateItem(int index, bool focus);

    protected override void Awake()
    {
        base.Awake();
        // One slot per item, sized from itemsCount at Awake, so the item count must already be
        // known then.
        for (int i = 0; i < itemsCount; i++)
        {
            animCoroutines.Add(null);
        }
    }

    protected override void SetItemFocusState(int index, bool focus)
    {
        var oldRoutine = animCoroutines[index];
        if (oldRoutine != null) StopCoroutine(oldRoutine);

        var newRoutine = AnimateItem(index, focus);
        animCoroutines[index] = newRoutine;
        StartCoroutine(newRoutine);
    }

    public override void ClearFocus() {
        for (int i = 0; i < animCoroutines.Count; i++) {
            var routine = animCoroutines[i];
            if (routine != null) StopCoroutine(routine);
        }
        base.ClearFocus();
    }
}

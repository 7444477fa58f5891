/*
 * Tracks a fixed number of collectors that fill as collectable symbols land on the grid, and saves
 * which ones are filled through StatePrefsController. ProcessCollectorState decides and saves the
 * new count at once. Collect later plays the per-slot animations over time, using the count
 * recorded beforehand. The saved state is loaded, and the visuals rebuilt, only after the game
 * controller reports it is ready.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using _Core._Scripts.Utility;

[System.Serializable]
public abstract class CollectorState
{
    /// <summary>
    /// One flag per collector, sized from the subclass's amount; true means that collector is
    /// filled.
    /// </summary>
    public bool[] isCollected;
    public abstract int amount { get; }

    public CollectorState()
    {
        isCollected = new bool[amount];
    }
}

public abstract class GridCollectorManager<STATE, GAMECONTROLLER, GRIDSLOT> : MonoBehaviour
    where STATE : CollectorState, new()
    where GAMECONTROLLER : AbstractGameController
    where GRIDSLOT : AbstractGridSlot
{
    protected abstract string StatePrefixName { get; }
    public int ActiveCollectorsCount { get; protected set; }
    /// <summary>
    /// Count recorded by ProcessCollectorState before new collections are added, so CollectRoutine
    /// can give each animation its collector index; it is reset to 0 when the routine ends.
    /// </summary>
    protected int CollectorCountBeforeCollect;
    public abstract int CollectorAmount { get; }
    public abstract float CollectIntevalTime { get; }

    /// <summary>
    /// Usefull for when bonuses check the collector state
    /// </summary>
    public int SlotsToBeCollectedCount { get { return slotsToCollect.Count; } }
    protected List<GRIDSLOT> slotsToCollect = new List<GRIDSLOT>();

    protected StatePrefsController<STATE> statePrefsController;
    protected GAMECONTROLLER gameController;
    protected CoroutineHandler coroutineHandler;

    protected virtual void Start()
    {
        coroutineHandler = new CoroutineHandler(this);
        ResetCollectorVisualState();

        gameController = Singleton<AbstractGameController>.InstanceAs<GAMECONTROLLER>();
        gameController.OnGameReadyEvent += OnGameReady;
    }

    /// <summary>
    /// Writes the first ActiveCollectorsCount flags as true and the rest false, or all false on
    /// forceReset, then saves. It needs statePrefsController, which exists only after OnGameReady.
    /// </summary>
    protected virtual void SaveCollectorState(bool forceReset = false)
    {
        for (int i = 0; i < statePrefsController.CurrentState.isCollected.Length; i++)
        {
            if (!forceReset)
                statePrefsController.CurrentState.isCollected[i] = (i < ActiveCollectorsCount) ? true : false;
            else
                statePrefsController.CurrentState.isCollected[i] = false;
        }

        statePrefsController.Save();
    }

    protected virtual void OnGameReady()
    {
        statePrefsController = new StatePrefsController<STATE>(gameController, StatePrefixName + "Collector");
        statePrefsController.OnStateChanged += OnCollectorStateChanged;
        // Applies the state already loaded, rebuilding visuals and the active count, before any
        // change event fires.
        OnCollectorStateChanged(statePrefsController.CurrentState);
    }

    protected virtual void OnCollectorStateChanged(STATE newCollectorState)
    {
        ResetCollectorVisualState();
        // The count is rebuilt from the flags; for example, [true, true, false] gives 2.
        ActiveCollectorsCount = 0;
        for (int i = 0; i < newCollectorState.isCollected.Length; i++)
        {
            bool collected = newCollectorState.isCollected[i];
            if (collected)
            {
                ActiveCollectorsCount++;
            }
            SetVisualCollectorState(i, collected);
        }
    }

    public void ResetCollectorState()
    {
        SaveCollectorState(true);
        ActiveCollectorsCount = 0;
        ResetCollectorVisualState();

    }

    protected abstract void SetVisualCollectorState(int collectorIndex, bool collected);

    protected abstract void ResetCollectorVisualState();

    public virtual void ProcessCollectorState(List<GRIDSLOT> possibleCollectorSlots, bool collectAll)
    {
        // Sort the collectable symbols that came on the current spin so that the most left
        // collectable will be the first to be collected
        possibleCollectorSlots.Sort((GRIDSLOT slotA, GRIDSLOT slotB) =>
        {
            // Candidates beyond the free collectors are dropped below, so this order decides which
            // ones are kept.
            return slotA.GetCoords().x - slotB.GetCoords().x;
        });

        // Unless collectAll is set, one collector is held back. For example, 5 collectors with 2
        // active gives 2 free, or 3 with collectAll, and never fewer than 0.
        int collectorsAbleToCollect = Mathf.Max(collectAll ?
            CollectorAmount - ActiveCollectorsCount :
            (CollectorAmount - 1 - ActiveCollectorsCount), 0);

        slotsToCollect.Clear();

        for (int i = 0; i < possibleCollectorSlots.Count; i++)
        {
            if (collectorsAbleToCollect > 0)
            {
                slotsToCollect.Add(possibleCollectorSlots[i]);
                collectorsAbleToCollect--;
            }
        }

        int slotCollectedCount = slotsToCollect.Count;
        CollectorCountBeforeCollect = ActiveCollectorsCount;

        // Filling every collector saves an all-false state, while ActiveCollectorsCount stays at
        // the full amount for this spin. For example, with 5 collectors, 2 active plus 3 collected
        // takes this branch, while 2 plus 2 saves four true flags.
        if (ActiveCollectorsCount + slotCollectedCount >= CollectorAmount)
        {
            ActiveCollectorsCount = CollectorAmount;
            SaveCollectorState(true);
        }
        else if (slotCollectedCount > 0)
        {
            ActiveCollectorsCount += slotCollectedCount;
            SaveCollectorState(false);
        }
    }


    public virtual RoutineCancelToken Collect()
    {
        var coroutine = StartCoroutine(CollectRoutine());

        // Cancelling stops each per-collector coroutine and redraws from the saved state, which
        // already holds the result of ProcessCollectorState.
        return new RoutineCancelToken(this, coroutine, () =>
        {
            for (int i = 0; i < CollectorAmount; i++)
            {
                coroutineHandler.StopCoroutineWithID("SingleCollect" + i.ToString());
            }
            OnCollectorStateChanged(statePrefsController.CurrentState);
        });
    }

    protected abstract IEnumerator SingleCollect(GRIDSLOT slot, int collectorCollectIndex);

    IEnumerator CollectRoutine()
    {
        int count = slotsToCollect.Count;
        float intevalTime = CollectIntevalTime;
        if (count > 0)
        {
            yield return OnBeforeCollectStart();
            for (int i = 0; i < count; i++)
            {
                // IDs use the position in this sequence, and count never exceeds CollectorAmount,
                // so the cancel action's loop covers them all.
                string tokenID = "SingleCollect" + i.ToString();
                //INTEVAL COLLECT
                if (i != count - 1)
                {
                    //Stop any (if has) collect that hasn't finished, and start the new one
                    coroutineHandler.StopCoroutineWithID(tokenID);
                    // Each collect except the last runs on its own and overlaps the next, which
                    // starts after intevalTime. The last one is awaited, so OnAfterCollectEnd runs
                    // only after it finishes.
                    coroutineHandler.StartCoroutineWithID(SingleCollect(
                        slotsToCollect[i], CollectorCountBeforeCollect + i), tokenID);
                    //Wait before executing the next one
                    yield return WaitForSecondsCustom.Get(intevalTime, true, false);
                }
                //LAST COLLECT IN THE SEQUENCE
                else
                {
                    yield return SingleCollect(slotsToCollect[i], CollectorCountBeforeCollect + i);
                }
            }
            yield return OnAfterCollectEnd();
            CollectorCountBeforeCollect = 0;
        }
    }

    protected virtual IEnumerator OnBeforeCollectStart()
    {
        yield break;
    }
    protected virtual IEnumerator OnAfterCollectEnd()
    {
        yield break;
    }
}

/*
 * Holds a grid of slots and runs the symbol reveal over it. Awake calls Setup, which has the
 * subclass build the slot list. PlayWithData stores the grid data and then starts the subclass's
 * reveal coroutine, whose handle stays set until EndReveal clears it. The public Invoke methods
 * let reveal code raise the start, end and finished events. The expectation helpers split
 * expectation data by scatter flag and map each entry's LastIndex onto a column or row using the
 * grid width, bounds.x.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using SlotsGame.SharedResources;
public abstract class AbstractGrid : GameEntityBase
{
    #region From Scriptables
    [SerializeField] protected Vector2Int bounds;
    [SerializeField] protected Vector2 spacing;
    #endregion

    #region Custom Scripable Triggers

    #region Overridables
    #region Calculated References
    public virtual bool RevealPerColumn => false;
    public virtual Vector2Int RevealDirection => Vector2Int.one;
    public virtual List<SymbolType> ExpectationSymbols { get; }
    public virtual List<SymbolType> RemovedSymbolsForScatterExpectations { get;}

    #endregion

    #endregion

    #region Data
    /// <summary>
    /// Stores the data used to present the window
    /// </summary>
    public AbstractGridData currentData { get; protected set; }

    #endregion

    #region Internal Control

    protected Coroutine revealRoutine;

    #endregion

    #region Events

    #region Invokable
    public void InvokeRevealSymbolsInStartedEvent()
    {
        OnRevealSymbolsInStartedEvent?.Invoke();
    }
    public void InvokeRevealSymbolsInEndedEvent()
    {
        OnRevealSymbolsInEndedEvent?.Invoke();
    }
    public void InvokeRevealSymbolsOutStartedEvent()
    {
        OnRevealSymbolsOutStartedEvent?.Invoke();
    }
    public void InvokeRevealSymbolsOutEndedEvent()
    {
        OnRevealSymbolsOutEndedEvent?.Invoke();
    }
    public void InvokeRevealFinishedEvent()
    {
        OnRevealFinishedEvent?.Invoke();
    }
    #endregion

    #region Public
    public event Action OnRevealSymbolsOutStartedEvent;
    public event Action OnRevealSymbolsOutEndedEvent;

    public event Action OnRevealSymbolsInStartedEvent;
    public event Action OnRevealSymbolsInEndedEvent;

    /// <summary>
    /// Called after <see cref="Reveal_Routine"/> is finished.
    /// </summary>
    public event Action OnRevealFinishedEvent;
    #endregion
    #endregion

    #region Management

    /// <summary>
    /// Resets every slot's animation and turns focus back on with no transition, which undoes any
    /// darkening left by a win display.
    /// </summary>
    public virtual void CancelWinlines()
    {
        for (int i = 0; i < Slots.Count; i++)
        {
            var slot = Slots[i];
            slot.ResetAnimation();
            slot.SetFocused(true, false);
        }
    }

    #endregion

    #region Properties
    public virtual List<AbstractGridSlot> Slots => slots;
    /// <summary>
    /// Not serialized, so the list is empty on load and filled only by AssembleSlots at runtime.
    /// </summary>
    [NonSerialized]
    protected List<AbstractGridSlot> slots = new List<AbstractGridSlot>();
    public virtual Vector2Int Bounds => bounds;
    public virtual Vector2 Spacing => spacing;
    #endregion

    #endregion

    #region Unity
    protected virtual void Awake()
    {
        Setup();
    }
    #endregion

    #region Management

    #region Abstract
    protected abstract void AssembleSlots();
    #endregion
    #region Normal

    protected virtual void Setup()
    {
        AssembleSlots();
    }

    /// <summary>
    /// Assigns symbols by position and stops at whichever list is shorter. With 15 slots and 10
    /// symbols, only the first 10 slots change, and an empty array changes none.
    /// </summary>
    public virtual void SetSymbols(SymbolType[] symbols)
    {
        for (int i = 0; i < Slots.Count; i++)
        {
            if (i > symbols.Length - 1)
                break;
            Slots[i].SetSymbol(symbols[i]);
        }
    }
    #endregion

    #endregion

    #region Reveal

    protected abstract IEnumerator Reveal_Routine();
    protected virtual void EndReveal()
    {
        revealRoutine = null;
    }
    protected virtual void PlayReveal()
    {
        revealRoutine = StartCoroutine(Reveal_Routine());
    }
    /// <summary>
    /// The base version stops any running reveal and clears its handle. Overrides can add the end
    /// state on top of this.
    /// </summary>
    public virtual void SetRevealToEndState(SymbolType[] symbols, Action onEndReveal)
    {
        if (revealRoutine != null)
        {
            StopCoroutine(revealRoutine);
            EndReveal();
        }
    }
    public virtual void PlayWithData<GRIDDATA>(GRIDDATA data) where GRIDDATA : AbstractGridData
    {
        SetCurrentData(data);
        
        PlayReveal();
    }
    /// <summary>
    /// A reference comparison, so passing the same data instance again leaves currentData as it is.
    /// </summary>
    public virtual void SetCurrentData<GRIDDATA>(GRIDDATA data) where GRIDDATA : AbstractGridData
    {
        if (data != currentData)
        {
            currentData = data;
        }
    }
    #endregion

    #region Utils

    /// <summary>
    /// Parses the value's string form, so a non-integer text throws a FormatException and a null
    /// value throws before parsing.
    /// </summary>
    protected int ParseToInt(object serialized) => int.Parse(serialized.ToString());

    protected virtual (ExpectationData[] normals, ExpectationData[] scatters) ProcessExpectations(int index, ExpectationData[] expectations)
    {
        ExpectationData[] normals = expectations.Where(e => !e.scatterExpectation).ToArray();
        ExpectationData[] scatters = expectations.Where(e => e.scatterExpectation).ToArray();

        return (normals, scatters);
    }
    /// <summary>
    /// Keeps entries whose LastIndex falls in the given column. With bounds.x 5, LastIndex 7 gives
    /// 7 % 5 = 2, so it lands in column 2.
    /// </summary>
    protected virtual ExpectationData[] GetColumnExpectations(ExpectationData[] expectations, int index) => expectations.Where(e => e.LastIndex % bounds.x == index).ToArray();
    /// <summary>
    /// Keeps entries whose LastIndex falls in the given row. With bounds.x 5 and index 1, that is
    /// LastIndex 5 through 9.
    /// </summary>
    protected virtual ExpectationData[] GetRowExpectations(ExpectationData[] expectations, int index) => expectations.Where(e => e.LastIndex >= index * bounds.x && e.LastIndex < (index + 1) * bounds.x).ToArray();

    #endregion
}

using UnityEngine;
using Scriptable.Events;

public abstract class FocusableItemManagerBase : MonoBehaviour
{
    [ReadOnly] [SerializeField] protected int focusedIndex = -1;

    [Header("Sfx")]
    [SerializeField] protected CustomAudioClip sfxChangeItemFocus;

    [Header("Events")]
    public UnityIntEvent OnFocusChanged;
    public UnityIntEvent OnItemSelected;

    protected bool isActive;

    /// <summary>
    /// When true, selecting an item ends the manager before OnItemSelected fires.
    /// </summary>
    protected virtual bool selectItemCallEnd => true;

    public int FocusedItemIndex => focusedIndex;
    protected virtual int itemsCount => 0;
    protected abstract void SetItemFocusState(int index, bool focus);

    public bool IsActive => isActive;

    protected virtual void Awake()
    {

    }

    /// <summary>
    /// Called to start the manager, should be used in order to initizalize or add all necessary references/configurations.
    /// </summary>
    public void Begin(bool changeCabinetButtonsState = true, bool isOnBonus = false)
    {
        if (isActive) return;

        // Runs while still inactive, so listeners get OnFocusChanged(-1) before OnBegin.
        ClearFocus();

        isActive = true;
        OnBegin();
    }

    protected virtual void OnBegin() { }

    /// <summary>
    /// Called to end the manager, should be used to end all routines and remove all necessary references.
    /// </summary>
    public void End(bool changeCabinetButtonsState = true)
    {
        if (!isActive) return;
     
        ClearFocus();

        isActive = false;
        OnEnd();
    }

    protected virtual void OnEnd() { }

    /// <summary>
    /// Clears the current pointer focus.
    /// </summary>
    public virtual void ClearFocus()
    {
        focusedIndex = -1;
        OnFocusChanged?.Invoke(focusedIndex);
    }

    /// <summary>
    /// Changes the text focus to the next line. If the focus is pointing to the last line,
    /// it is changed to the frist line.
    /// </summary>
    public virtual void ChangeItemFocusToNext()
    {
        if (!isActive) return;

        focusedIndex = GetNextIndex();
        OnItemFocusChanged();
    }
    /// <summary>
    /// Changes the text focus to the previous line. If the focus is pointing to the first line,
    /// it is changed to the last line.
    /// </summary>
    public virtual void ChangeItemFocusToPrevious()
    {
        if (!isActive) return;

        focusedIndex = GetPreviousIndex();
        OnItemFocusChanged();
    }

    protected virtual void OnItemFocusChanged()
    {
        for (int i = 0; i < itemsCount; i++)
        {
            SetItemFocusState(i, i == focusedIndex);
        }

        sfxChangeItemFocus?.Play();
        OnFocusChanged?.Invoke(focusedIndex);
    }

    protected virtual int GetNextIndex()
    {
        // Pre-increment writes the field before wrapping: from -1 the first step lands on 0, and
        // from the last item it wraps to 0.
        return (int)Mathf.Repeat(++focusedIndex, itemsCount);
    }
    protected virtual int GetPreviousIndex()
    {
        // From no focus (-1) this computes Repeat(-2, count), so with 5 items focus lands on index
        // 3.
        return (int)Mathf.Repeat(--focusedIndex, itemsCount);
    }
    protected virtual int GetRandomIndex()
    {
        return UnityEngine.Random.Range(0, itemsCount);
    }

    public virtual void SelectFocusedItem()
    {
        if (!isActive) return;
        if (focusedIndex != -1)
        {
            OnSelectItem(focusedIndex);
        }
        else
        {
            // With nothing focused, selection falls back to a random item in [0, itemsCount).
            OnSelectItem(GetRandomIndex());
        }
    }

    protected virtual void OnSelectItem(int index)
    {
        // End clears focus and fires OnFocusChanged(-1) first, so OnItemSelected listeners see an
        // inactive manager with no focus.
        if (selectItemCallEnd)
            End();

        OnItemSelected?.Invoke(index);
    }

    public virtual void SetFocusedIndex(int index)
    {
        // Only stores the index; item states, the sound and OnFocusChanged are not triggered.
        if (index < 0 || index > itemsCount - 1)
        {
            Debug.LogWarning("The index parameter is outside the itens range and was remapped to avoid errors");
            index = Mathf.Clamp(index, 0, itemsCount - 1);
        }

        focusedIndex = index;
    }
}

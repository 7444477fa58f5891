/*
 * Pushes a value produced by the subclass's GetReferenceValue into the ISetReference<T> component
 * on target. The push happens in Awake when setOnAwake is set and in Start otherwise, so it
 * happens exactly once.
 */
using UnityEngine;

/// <summary>
/// Sets any serialized reference to whatever is referenced 
/// by any class that implements ISetReference<>
/// </summary>
public abstract class SetReferenceBase<T> : MonoBehaviour
{
    [SerializeField] private bool setOnAwake = false;
    [SerializeField] private MonoBehaviour target = null;

    private ISetReference<T> targetInterface;

    protected T m_ValueToBeSet;

    protected abstract void GetReferenceValue();

    protected void Awake()
    {
        // Looked up in Awake in both modes so that Start can use it; target must be assigned in
        // the inspector.
        targetInterface = target.GetComponent<ISetReference<T>>();

        if (setOnAwake)
        {
            SetReferenceValue();
        }
    }

    protected void Start()
    {
        if (!setOnAwake)
        {
            SetReferenceValue();
        }
    }

    private void SetReferenceValue()
    {
        GetReferenceValue();
        targetInterface.SetReference(m_ValueToBeSet);
    }


}

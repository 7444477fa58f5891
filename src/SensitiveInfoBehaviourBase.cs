/*
 * Caches in Awake the COMPONENT on the same GameObject, which subclasses show or hide.
 */
using UnityEngine.UI;

public abstract class SensitiveInfoBehaviourBase<COMPONENT> : AbstractSensitiveInfoBehaviour
    where COMPONENT : UnityEngine.Object
{
    protected COMPONENT component;

    protected virtual void Awake()
    {
        component = GetComponent<COMPONENT>();
    }
}

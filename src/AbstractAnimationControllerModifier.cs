/*
 * Asset type for hooks that an animation controller runs on each shown frame, either immediately
 * or from LateUpdate.
 */
using UnityEngine;

public abstract class AbstractAnimationControllerModifier<RENDERER, ID> : ScriptableObject
{
    [SerializeField]
    public EProcessType processType;

    public abstract void ProcessModifiers(RENDERER renderer, ID objectID, string animationName, int frameIndex);
    
    public enum EProcessType
    {
        LateUpdate,
        Immediate
    }
}

/*
 * Runs a list of conditional setting overrides against a renderer each time a frame is processed.
 * The default setting is applied first. Then every entry whose ID, animation name and frame
 * filters all pass is applied in list order, so a later match overwrites an earlier one where both
 * write the same property. Subclasses supply the two apply methods.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AnimationControllerModifierBase<MODIFIERSETTING, ID, RENDERER> : AbstractAnimationControllerModifier<RENDERER, ID>
  where MODIFIERSETTING : struct where ID : System.IComparable
  {

    [field: SerializeField]
    public MODIFIERSETTING defaultSetting { get; private set; } = new MODIFIERSETTING();

    [field: SerializeField]
    public List<ModifierDefinition<MODIFIERSETTING, ID>> modifiers { get; private set; } = new List<ModifierDefinition<MODIFIERSETTING, ID>>();

    public override void ProcessModifiers(RENDERER renderer, ID objectID, string animationName, int frameIndex)
    {
        // The default is applied before any match on every call, so a property that no entry
        // overrides falls back to the default setting.
        ApplyDefaultModifier(renderer, defaultSetting);

        for (int i = 0; i < modifiers.Count; i++)
        {
            var modifier = modifiers[i];

            if (modifier.ValidateIDS(objectID, animationName) && modifier.ValidateFrame(frameIndex))
            {
                this.ApplyModifier(renderer, modifier.modifierSetting);
            }
        }
    }

    protected abstract void ApplyModifier(RENDERER renderer, MODIFIERSETTING modifier);
    protected abstract void ApplyDefaultModifier(RENDERER renderer, MODIFIERSETTING modifier);
}

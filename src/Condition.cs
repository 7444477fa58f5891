using System;

/// <summary>
/// Simple class that can be used to create an on/off state for "rulles" checking.
/// </summary>
public class Condition
{
    private Func<bool> conditionDef;

    /// <summary>
    /// The delegate runs on every MetCondition call; nothing is cached, and a null delegate throws
    /// there.
    /// </summary>
    public Condition(Func<bool> conditionDef) => this.conditionDef = conditionDef;

    /// <summary>
    /// Checks for the condition definition.
    /// </summary>
    public bool MetCondition() => conditionDef.Invoke();
}

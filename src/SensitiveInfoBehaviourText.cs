/// <summary>
/// Hides or shows a legacy UI Text by disabling or enabling the component only.
/// </summary>
public sealed class SensitiveInfoBehaviourText : SensitiveInfoBehaviourBase<UnityEngine.UI.Text>
{
    public override void Hide ()
    {
        component.enabled = false;
    }

    public override void Show ()
    {
        component.enabled = true;
    }
}

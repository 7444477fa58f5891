/// <summary>
/// Hides a TextMeshPro text by setting its alpha to 0 and disabling it; Show sets alpha 1 and
/// enables it.
/// </summary>
public sealed class SensitiveInfoBehaviourTMP : SensitiveInfoBehaviourBase<TMPro.TMP_Text>
{

    protected override void Awake ()
    {
        base.Awake();
    }

    public override void Hide ()
    {
        component.SetAlpha(0);
        component.enabled = false;
    }

    public override void Show ()
    {
        component.SetAlpha(1);
        component.enabled = true;
    }
}

/// <summary>
/// Concrete base game window over the abstract game types, using SimpleGameVideoDeckPopup popups.
/// </summary>
public class SimpleBaseGameVideoDeckWindow : BaseGameVideoDeckWindowBase<AbstractGameController, AbstractGameLayout, MainButtonBar, SimpleGameVideoDeckPopup>
{
    
}

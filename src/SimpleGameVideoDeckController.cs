/// <summary>
/// Concrete game deck controller over the abstract game types and CanvasGroupVideoDeckWindow
/// windows.
/// </summary>
public class SimpleGameVideoDeckController : GameVideoDeckControllerBase<AbstractGameController, AbstractGameLayout, MainButtonBar, CanvasGroupVideoDeckWindow>
{
    
}

/// <summary>
/// Generic video deck window whose virtual Start fills three fields. The controller comes from the
/// AbstractGameController singleton cast to GAMECONTROLLER, the layout from the AbstractGameLayout
/// singleton, and the button bar through that controller.
/// </summary>
public abstract class GameVideoDeckWindowBase<GAMECONTROLLER, GAMELAYOUT, BUTTONBAR> : BackgroundVideoDeckWindow
    where GAMECONTROLLER : AbstractGameController
    where GAMELAYOUT : AbstractGameLayout
    where BUTTONBAR : MainButtonBar
{
    protected GAMECONTROLLER gameController;

    protected GAMELAYOUT gameLayout;

    protected BUTTONBAR buttonBar;

    protected virtual void Start()
    {
        gameController = Singleton<AbstractGameController>.InstanceAs<GAMECONTROLLER>();
        gameLayout = Singleton<AbstractGameLayout>.InstanceAs<GAMELAYOUT>();
        buttonBar = gameController.GetButtonBar<BUTTONBAR>();
    }
}

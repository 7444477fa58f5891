/*
 * Drives the game's video deck, switching it to the "BaseGameWindow" window when a scene loads and
 * when a big win starts, and showing the lookup object while a big win runs. Start resolves the
 * controller, layout and button bar and subscribes the handlers. OnDestroy removes the same
 * handlers through the AbstractGameController singleton.
 */
using UnityEngine;

public class GameVideoDeckControllerBase<GAMECONTROLLER, GAMELAYOUT, BUTTOBAR, WINDOW> : CanvasGroupDeckControllerBase<GameVideoDeckControllerBase<GAMECONTROLLER, GAMELAYOUT, BUTTOBAR, WINDOW>, WINDOW>
    where GAMECONTROLLER : AbstractGameController
    where GAMELAYOUT : AbstractGameLayout
    where BUTTOBAR : MainButtonBar
    where WINDOW : CanvasGroupVideoDeckWindow
{
    protected GAMECONTROLLER gameController;

    protected GAMELAYOUT gameLayout;

    protected BUTTOBAR buttonBar;

    [SerializeField]
    protected GameObject lookupGameObject;

    protected override void Start()
    {
        base.Start();
        // The shared AbstractGameController singleton is cast to GAMECONTROLLER. The layout and
        // button bar are then taken from that controller, so this line must run first.
        gameController = Singleton<AbstractGameController>.InstanceAs<GAMECONTROLLER>();
        gameLayout = gameController.GetLayout<GAMELAYOUT>();
        buttonBar = gameController.GetButtonBar<BUTTOBAR>();
        gameController.OnSceneLoadedEvent += new System.Action(GameController_OnSceneLoadedEvent);
        gameController.Layout.BigWinUI.OnBigWinStart += TurnOnLookUpAndBaseGameWindow;
        gameController.Layout.BigWinUI.OnBigWinEnd += TurnOffLookup;
        // The lookup object starts hidden and is shown by TurnOnLookup, for example at the start
        // of a big win.
        lookupGameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscription goes through IfInstanceNotNull with the controller it supplies, rather
        // than through the cached gameController field.
        Singleton<AbstractGameController>.IfInstanceNotNull(delegate (AbstractGameController gController)
        {
            gController.OnSceneLoadedEvent -= new System.Action(GameController_OnSceneLoadedEvent);
            gController.Layout.BigWinUI.OnBigWinStart -= TurnOnLookUpAndBaseGameWindow;
            gController.Layout.BigWinUI.OnBigWinEnd -= TurnOffLookup;
        }, null);

    }

    protected void TurnOffLookup ()
    {
        lookupGameObject.SetActive(false);
    }

    protected void TurnOnLookup()
    {
        lookupGameObject.SetActive(true);
    }

    protected void TurnOffLookup (BonusBase bonus)
    {
        TurnOffLookup();
    }

    protected void TurnOnLookup (BonusBase bonus)
    {
        TurnOnLookup();
    }

    protected virtual void GameController_OnSceneLoadedEvent()
    {
        ChangeWindow("BaseGameWindow", true, false);
    }

    protected void TurnOnLookUpAndBaseGameWindow ()
    {
       
        TurnOnLookup();
        ChangeWindow("BaseGameWindow", true, false);

    }

}

/*
 * Controls the lobby's video deck by reacting to cabinet game events and to changes of the deck's
 * owner context. Presentation-complete and game-over-continue events, and the back, bonus and
 * game-over owners, show the deck on its default window. Free play and debug show named windows,
 * and a set of game owners hide the deck.
 */
using com.telbeno.cabinet;
using com.telbeno.cabinet.context;
using com.telbeno.cabinet.events;

public sealed class LobbyVdeoDeckController : CanvasGroupDeckControllerBase<LobbyVdeoDeckController, CanvasGroupVideoDeckWindow>
{
    private ControlContext lastOwnerContext;

    protected override void Start ()
    {
        base.Start();
        // Registers with the cabinet's game event stream after the base Start has run.
        Cabinet.gameEvents.registerCallback(OnGameEvent);
    }

    private void OnGameEvent (GameEvent gameEvent)
    {
        switch (gameEvent.EventType)
        {
            case GameEventType.SCW_PresentationComplete:
            case GameEventType.GameOverContinue:
                ShowDeck();
                ChangeWindow(defaultWindow.id);
                break;
                   
        }
    }

    protected override void OnContextOwnerOrStateChanged(DeckContextData contextData)
    {
        // Returns before calling the base, so a change that keeps the same owner context never
        // reaches the base handler.
        if (lastOwnerContext == contextData.ownerContext)
        {
            return;
        }

        lastOwnerContext = contextData.ownerContext;
        // Owner contexts not listed here leave the deck's visibility and window unchanged but
        // still reach the base handler.
        switch (contextData.ownerContext)
        {
            case ControlContext.BACK:
            case ControlContext.BONUS:
            case ControlContext.GAME_OVER:
                ShowDeck();
                ChangeWindow(defaultWindow.id);
                break;
            case ControlContext.FREE_PLAY:
                ShowDeck();
                ChangeWindow("MainWindow", true);
                break;
            case ControlContext.DEBUG:
                ShowDeck();
                ChangeWindow("TouchTestWindow");
                break;
            case ControlContext.BLINDS_SLOT:
            case ControlContext.BLINDS_WAGER_OFFER:
            case ControlContext.BONUS_WHEEL:
            case ControlContext.DOUBLE_CARDS:
            case ControlContext.HIGH_CARD:
            case ControlContext.JOIN_GAME:
            case ControlContext.MEA_GIFTING:
            case ControlContext.PICK_GAMES:
                HideDeck();
                break;
                
        }

        base.OnContextOwnerOrStateChanged(contextData);
    }

}

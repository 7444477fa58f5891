/*
 * Closes the generic window base over the abstract controller, layout and plain MainButtonBar.
 */
using UnityEngine;

public class GameVideoDeckWindow : GameVideoDeckWindowBase<AbstractGameController, AbstractGameLayout, MainButtonBar>
{
    
}

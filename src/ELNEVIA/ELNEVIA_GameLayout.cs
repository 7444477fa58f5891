namespace ELNEVIA
{
    /// <summary>
    /// The game's layout: the framework's GameLayout (win field roll-up, soundtrack, popups and
    /// cabinet lights) that FG2GameController and the video-deck windows of this game address.
    /// </summary>
    public class ELNEVIA_GameLayout : GameLayout
    {
    }
}

namespace Lannovan.GameTerminal.Slots
{
    /// <summary>
    /// One grid of a game's math properties file. Nothing reads its fields yet; JSON members it does not
    /// name are skipped when the file is read.
    /// </summary>
    public class GridProperties
    {
    }
}

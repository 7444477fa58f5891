// Stand-in for NaughtyAttributes' EColor: the colours its inspector drawing takes.
namespace NaughtyAttributes
{
    public enum EColor
    {
        Clear,
        White,
        Black,
        Gray,
        Red,
        Pink,
        Orange,
        Yellow,
        Green,
        Blue,
        Indigo,
        Violet
    }
}

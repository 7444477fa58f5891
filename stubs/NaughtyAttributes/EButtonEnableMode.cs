// Stand-in for NaughtyAttributes' EButtonEnableMode: when an inspector button may be pressed.
namespace NaughtyAttributes
{
    public enum EButtonEnableMode
    {
        Always,
        Editor,
        Playmode
    }
}

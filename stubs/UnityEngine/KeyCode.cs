// Stand-in for Unity's KeyCode: the keys the project names, with Unity's numbering.
namespace UnityEngine
{
    /// <summary>
    /// Unity defines many more keys, such as B or Escape; those have no name here.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, H = 104, L = 108, Z = 122,
        KeypadEnter = 271,
        RightShift = 303, LeftShift = 304,
        RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333,
    }
}

// Stand-in for Unity's OperatingSystemFamily: the families of operating system a player runs on.
namespace UnityEngine
{
    public enum OperatingSystemFamily
    {
        Other = 0,
        MacOSX = 1,
        Windows = 2,
        Linux = 3
    }
}

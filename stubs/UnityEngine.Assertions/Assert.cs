// Stand-in for Unity's Assertions.Assert: the project names the type but calls none of its members.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

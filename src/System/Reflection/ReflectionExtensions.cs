using System.Reflection;

namespace System.Reflection
{
    internal static class ReflectionExtensions
    {
        public static bool IsConstructedGenericType(this TypeInfo type)
        {
            // TypeInfo derives from Type, so this cast always succeeds.
            return ((System.Type)type).IsConstructedGenericType;
        }
    }
}

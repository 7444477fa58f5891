/*
 * Adds an extension form of IsConstructedGenericType on TypeInfo that returns the property's
 * value.
 */
using System.Reflection;

namespace System.Reflection
{
    internal static class ReflectionExtensions
    {
        public static bool IsConstructedGenericType(this TypeInfo type)
        {
            return type.IsConstructedGenericType;
        }
    }
}

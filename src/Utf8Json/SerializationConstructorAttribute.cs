/*
 * Parameterless marker attribute that can be placed once on a constructor and is inherited.
 */
using System;

namespace Utf8Json
{
    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = true)]
    public class SerializationConstructorAttribute : Attribute
    {
        public SerializationConstructorAttribute()
        {
        }
    }
}

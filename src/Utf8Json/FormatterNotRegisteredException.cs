/*
 * An Exception subclass that only passes its message to the base constructor.
 */
using System;

namespace Utf8Json
{
    public class FormatterNotRegisteredException : Exception
    {
        public FormatterNotRegisteredException(string message) : base(message)
        { }
    }
}

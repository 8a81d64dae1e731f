/*
 * An exception type that adds nothing beyond its two pass-through constructors.
 */
using System;

namespace Common
{
    public class InvalidStateException : Exception
    {
        public InvalidStateException()
        {
        }

        public InvalidStateException(string message) : base(message)
        {
        }
    }
}

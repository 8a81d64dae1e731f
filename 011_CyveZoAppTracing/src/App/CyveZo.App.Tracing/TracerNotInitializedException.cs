/*
 * Exception type that only passes its caller-supplied message to Exception.
 */
using System;

namespace CyveZo.App.Tracing
{
    public class TracerNotInitializedException : Exception
    {
        public TracerNotInitializedException(string message) : base(message)
        {
        }
    }
}

/*
 * Exception type that only passes its caller-supplied message to Exception.
 */
using System;

namespace CyveZo.App.Tracing
{
    public class MissingConfigurationException : Exception
    {
        public MissingConfigurationException(string message) : base(message)
        {
        }
    }
}

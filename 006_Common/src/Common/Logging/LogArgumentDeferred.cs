using System;

namespace Common.Logging
{
    /// <summary>
    /// A log argument that is only computed when a logger formats the message.
    /// </summary>
    public class LogArgumentDeferred
    {
        private readonly Func<object> _argument;

        public LogArgumentDeferred(Func<object> argument)
        {
            _argument = argument;
        }

        public override string ToString()
        {
            return _argument()?.ToString();
        }
    }
}

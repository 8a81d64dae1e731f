/*
 * An MvvmCross messenger message that carries one loggable event about a sound processor. Its
 * values are set once in the constructor and are read-only after that.
 */
using System.Collections.Generic;
using MvvmCross.Plugin.Messenger;
using SmartApp.Core.Enumerations;

namespace SmartApp.Core.Messages
{
    /// <summary>
    /// Something to log about a sound processor: its kind, category and values.
    /// </summary>
    public class LoggingStatusMessage : MvxMessage
    {
        public LoggingStatusMessage(object sender, LoggingType loggingType, Side side, string category, Dictionary<string, string> properties) : base(sender)
        {
            LoggingType = loggingType;
            Side = side;
            Category = category;
            // The dictionary reference is stored as passed, so later changes the sender makes to
            // it show through to subscribers.
            Properties = properties;
        }

        public LoggingType LoggingType { get; }

        public Side Side { get; }

        public string Category { get; }

        public Dictionary<string, string> Properties { get; }
    }
}

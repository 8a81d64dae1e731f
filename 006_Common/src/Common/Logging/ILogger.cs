/*
 * Logging contract with six levels, Trace through Fatal. Each level comes in the same four
 * overloads: a format string with arguments, optionally preceded by an exception, a format
 * provider, or both. MultipleLogger forwards every overload to its wrapped loggers, and NullLogger
 * ignores them all. A call with no format arguments passes an empty params array, not null.
 */
using System;

namespace Common.Logging
{
    public interface ILogger
    {
        // These will be called by the user of the library
        void Trace(
            string logMessage,
            params object[] arguments);
        /// <summary>
        /// The exception must come first. A call such as Trace("text", ex) binds to the previous
        /// overload instead and passes the exception as a format argument.
        /// </summary>
        void Trace(
            Exception exception,
            string logMessage,
            params object[] arguments);
        /// <summary>
        /// Takes an IFormatProvider ahead of the message, for implementations that format the
        /// arguments with a specific culture.
        /// </summary>
        void Trace(
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);
        /// <summary>
        /// Exception and provider combined; both must precede the message in this order.
        /// </summary>
        void Trace(Exception exception,
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);

        /// <summary>
        /// Debug, Info, Warn, Error and Fatal repeat the Trace overload set one for one. A new
        /// overload therefore has to be added to all six groups and to every implementer.
        /// </summary>
        void Debug(
            string logMessage,
            params object[] arguments);
        void Debug(
            Exception exception,
            string logMessage,
            params object[] arguments);
        void Debug(
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);
        void Debug(Exception exception,
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);

        void Info(
            string logMessage,
            params object[] arguments);
        void Info(
            Exception exception,
            string logMessage,
            params object[] arguments);
        void Info(
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);
        void Info(Exception exception,
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);

        void Warn(
            string logMessage,
            params object[] arguments);
        void Warn(
            Exception exception,
            string logMessage,
            params object[] arguments);
        void Warn(
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);
        void Warn(Exception exception,
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);

        void Error(
            string logMessage,
            params object[] arguments);
        void Error(
            Exception exception,
            string logMessage,
            params object[] arguments);
        void Error(
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);
        void Error(Exception exception,
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);

        /// <summary>
        /// LogManager sends MessageLevel.Fatal here; its other MessageLevel values map to the
        /// same-named groups above.
        /// </summary>
        void Fatal(
            string logMessage,
            params object[] arguments);
        void Fatal(
            Exception exception,
            string logMessage,
            params object[] arguments);
        void Fatal(
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);
        void Fatal(Exception exception,
            IFormatProvider formatProvider,
            string logMessage,
            params object[] arguments);
    }
}

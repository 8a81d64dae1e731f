/*
 * Implements ILogger and ILogLevels with no effect: every logging overload has an empty body, and
 * the level list is always empty. Because it holds no state, NullLogManager can return one shared
 * instance. Inside a MultipleLogger it adds no levels and writes nothing.
 */
using System.Collections.Generic;
using System.Linq;
#nullable enable

namespace Common.Logging
{
    public class NullLogger : ILogger, ILogLevels
    {
        /// <summary>
        /// Public, so callers can also create their own instances besides the one NullLogManager
        /// shares.
        /// </summary>
        public NullLogger()
        {
            
        }
        /// <summary>
        /// Empty rather than null, so the SelectMany in MultipleLogger.LogLevels flattens it
        /// without special handling.
        /// </summary>
        public IEnumerable<LogLevel> LogLevels => Enumerable.Empty<LogLevel>();

        /// <summary>
        /// The format string is never applied, so a malformed string or mismatched arguments raise
        /// nothing here.
        /// </summary>
        public void Debug(
            string msg,
            params object[] args)
        {
        }

        /// <summary>
        /// The ? marks on the exception and provider parameters affect only compiler nullability
        /// warnings under #nullable enable; the arguments are never read, so null causes no
        /// failure.
        /// </summary>
        public void Debug(
            System.Exception? ex,
            string msg,
            params object[] args)
        {
        }

        public void Debug(
            System.IFormatProvider? fmt,
            string msg,
            params object[] args)
        {
        }

        /// <summary>
        /// Here the provider parameter carries no ? mark, so passing null draws a compiler warning
        /// in a nullable context, but the call still does nothing.
        /// </summary>
        public void Debug(
            System.Exception? ex,
            System.IFormatProvider fmt,
            string msg,
            params object[] args)
        {
        }

        /// <summary>
        /// Error, Fatal, Info, Trace and Warn repeat the Debug overloads one for one, all with
        /// empty bodies.
        /// </summary>
        public void Error(
            string msg,
            params object[] args)
        {
        }

        public void Error(
            System.Exception? ex,
            string msg,
            params object[] args)
        {
        }

        public void Error(
            System.IFormatProvider? fmt,
            string msg,
            params object[] args)
        {
        }

        public void Error(System.Exception? ex,
            System.IFormatProvider fmt,
            string msg,
            params object[] args)
        {
        }

        public void Fatal(
            string msg,
            params object[] args)
        {
        }

        public void Fatal(
            System.Exception? ex,
            string msg,
            params object[] args)
        {
        }

        public void Fatal(
            System.IFormatProvider? fmt,
            string msg,
            params object[] args)
        {
        }

        public void Fatal(
            System.Exception? ex,
            System.IFormatProvider fmt,
            string msg,
            params object[] args)
        {
        }

        public void Info(
            string msg,
            params object[] args)
        {
        }

        public void Info(
            System.Exception? ex,
            string msg,
            params object[] args)
        {
        }

        public void Info(
            System.IFormatProvider? fmt,
            string msg,
            params object[] args)
        {
        }

        public void Info(
            System.Exception? ex,
            System.IFormatProvider fmt,
            string msg,
            params object[] args)
        {
        }

        /// <summary>
        /// Trace is the lowest MessageLevel, yet it is discarded exactly like Fatal; no level is
        /// treated differently here.
        /// </summary>
        public void Trace(
            string msg,
            params object[] args)
        {
        }

        public void Trace(
            System.Exception? ex,
            string msg,
            params object[] args)
        {
        }

        public void Trace(
            System.IFormatProvider? fmt,
            string msg,
            params object[] args)
        {
        }

        public void Trace(
            System.Exception? ex,
            System.IFormatProvider fmt,
            string msg,
            params object[] args)
        {
        }

        public void Warn(
            string msg,
            params object[] args)
        {
        }

        public void Warn(
            System.Exception? ex,
            string msg,
            params object[] args)
        {
        }

        public void Warn(
            System.IFormatProvider? fmt,
            string msg,
            params object[] args)
        {
        }

        /// <summary>
        /// Last of the 24 ILogger overloads, all present and all without effect.
        /// </summary>
        public void Warn(
            System.Exception? ex,
            System.IFormatProvider fmt,
            string msg,
            params object[] args)
        {
        }
    }
}

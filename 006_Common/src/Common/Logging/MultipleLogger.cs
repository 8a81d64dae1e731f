/*
 * Presents a set of loggers as one ILogger. Every overload hands its unchanged arguments to each
 * wrapped logger through the ForEach extension, and LogLevels merges the levels that the wrapped
 * loggers report. The class keeps no state beyond the sequence it was given, so its behaviour
 * follows whatever that sequence yields each time it is enumerated. MultipleLogManager passes it a
 * deferred query.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.App.Common.Extensions;

namespace Common.Logging
{
    public class MultipleLogger : ILogger, ILogLevels
    {
        /// <summary>
        /// Stored as given, not copied; it is enumerated again on every call, so a lazy sequence is
        /// re-evaluated each time.
        /// </summary>
        private readonly IEnumerable<ILogger> _loggers;

        public MultipleLogger(IEnumerable<ILogger> loggers)
        {
            _loggers = loggers;
        }

        /// <summary>
        /// Only loggers that implement ILogLevels contribute, and duplicates are removed. E.g. if A
        /// reports Error and Warn, B reports Warn and Info, and C lacks ILogLevels, the result is
        /// Error, Warn, Info. The result is recomputed on each enumeration.
        /// </summary>
        public IEnumerable<LogLevel> LogLevels => _loggers.OfType<ILogLevels>().SelectMany(l => l.LogLevels).Distinct();

        /// <summary>
        /// Arguments pass through unchanged; the same params array instance goes to every wrapped
        /// logger, so a logger that modifies it affects the ones after it.
        /// </summary>
        public void Debug(string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Debug(msg, args));
        }

        /// <summary>
        /// A single exception object is shared across all wrapped loggers.
        /// </summary>
        public void Debug(System.Exception ex, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Debug(ex, msg, args));
        }

        public void Debug(System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Debug(fmt, msg, args));
        }

        public void Debug(System.Exception ex, System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Debug(ex, fmt, msg, args));
        }

        /// <summary>
        /// Error, Fatal, Info, Trace and Warn follow the same pattern as Debug. The members are
        /// ordered alphabetically by level name, not by severity.
        /// </summary>
        public void Error(string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Error(msg, args));
        }

        public void Error(System.Exception ex, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Error(ex, msg, args));
        }

        public void Error(System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Error(fmt, msg, args));
        }

        public void Error(System.Exception ex, System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Error(ex, fmt, msg, args));
        }

        public void Fatal(string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Fatal(msg, args));
        }

        public void Fatal(System.Exception ex, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Fatal(ex, msg, args));
        }

        public void Fatal(System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Fatal(fmt, msg, args));
        }

        public void Fatal(System.Exception ex, System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Fatal(ex, fmt, msg, args));
        }

        /// <summary>
        /// Info forwards exactly like the other levels; no level filtering happens here, so each
        /// wrapped logger decides for itself whether to write.
        /// </summary>
        public void Info(string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Info(msg, args));
        }

        public void Info(System.Exception ex, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Info(ex, msg, args));
        }

        public void Info(System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Info(fmt, msg, args));
        }

        public void Info(System.Exception ex, System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Info(ex, fmt, msg, args));
        }

        public void Trace(string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Trace(msg, args));
        }

        public void Trace(System.Exception ex, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Trace(ex, msg, args));
        }

        public void Trace(System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Trace(fmt, msg, args));
        }

        public void Trace(System.Exception ex, System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Trace(ex, fmt, msg, args));
        }

        public void Warn(string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Warn(msg, args));
        }

        public void Warn(System.Exception ex, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Warn(ex, msg, args));
        }

        public void Warn(System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Warn(fmt, msg, args));
        }

        /// <summary>
        /// Last of the 24 forwards (six levels times four shapes) that ILogger requires; a new
        /// interface member needs a matching forward here.
        /// </summary>
        public void Warn(System.Exception ex, System.IFormatProvider fmt, string msg, params object[] args)
        {
            _loggers.ForEach(e => e.Warn(ex, fmt, msg, args));
        }
    }
}

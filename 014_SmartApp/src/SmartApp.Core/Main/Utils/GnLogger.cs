/*
 * Forwards Common.Logging.ILogger calls to Serilog's static Log class, making one Serilog call per
 * method. Each level has four overloads that differ only in an optional exception and an optional
 * format provider. Every overload builds a message template by putting TypeName and a colon in
 * front of the message. When an exception is given, its ToString text goes before 'Message:'. The
 * params arguments go to Serilog unchanged as template property values. LanteLixManager creates a
 * new instance for each request and uses the requested type's full name as TypeName.
 */
using System;
using Serilog;

namespace SmartApp.Core
{
    /// <summary>
    /// Provides an <see cref="Common.Logging.ILogger"/> implementation that forwards everything to Serilog.
    /// CIS is using the logging functionality from the Common lib, which abstracts the implementation with <see cref="Common.Logging.ILogger"/> and <see cref="Common.Logging.ILogManager"/>.
    /// Serilog also provides a way of abstraction with the ILogger, but the Common lib is compatible with Log4 and Microsoft.Extensions.Logging, requires an explicit integration to work with Serilog.
    /// So instead an <see cref="Common.Logging.ILogger"/> implementation is provided to keep the dependency within the customer app.
    /// </summary>
    public class GnLogger : Common.Logging.ILogger
    {
        /// <summary>
        /// No validation is done: a null typeName makes the prefix just ': ', because interpolation
        /// renders null as empty.
        /// </summary>
        public GnLogger(string typeName)
        {
            TypeName = typeName;
        }

        /// <summary>
        /// Example: TypeName 'App.Foo' and Info("Saved {Count}", 3) produce the template 'App.Foo:
        /// Saved {Count}' with Count = 3.
        /// </summary>
        public string TypeName { get; }

        #region ILogger

        public void Trace(string logMessage, params object[] arguments)
        {
            // Trace maps to Serilog's Verbose level. The interpolated string becomes the template,
            // so any braces in logMessage are read as Serilog placeholders and filled in order
            // from arguments.
            Log.Verbose($"{TypeName}: {logMessage}", arguments);
        }

        public void Trace(Exception exception, string logMessage, params object[] arguments)
        {
            // The exception reaches Serilog only as text inside the template, such as 'App.Foo:
            // System.Exception: boom. Message: retry'. No Exception object is passed, so sinks get
            // no separate exception property.
            Log.Verbose($"{TypeName}: {exception}. Message: {logMessage}", arguments);
        }

        public void Trace(IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            // Calling ToString(IFormatProvider) on a string returns that same string, so
            // formatProvider does not change the output; formatting the values is left to Serilog.
            Log.Verbose($"{TypeName}: {logMessage.ToString(formatProvider)}", arguments);
        }


        public void Trace(Exception exception, IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            // Both rules apply here: the exception text is inlined, and formatProvider has no
            // effect on the string.
            Log.Verbose($"{TypeName}: {exception}. Message: {logMessage.ToString(formatProvider)}", arguments);
        }

        public void Debug(string logMessage, params object[] arguments)
        {
            // Debug keeps the same level name in Serilog; the Debug overloads follow the Trace
            // pattern exactly.
            Log.Debug($"{TypeName}: {logMessage}", arguments);
        }

        public void Debug(Exception exception, string logMessage, params object[] arguments)
        {
            Log.Debug($"{TypeName}: {exception}. Message: {logMessage}", arguments);
        }

        public void Debug(IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            Log.Debug($"{TypeName}: {logMessage.ToString(formatProvider)}", arguments);
        }

        public void Debug(Exception exception, IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            Log.Debug($"{TypeName}: {exception}. Message: {logMessage.ToString(formatProvider)}", arguments);
        }

        public void Info(string logMessage, params object[] arguments)
        {
            // Info maps to Serilog's Information level.
            Log.Information($"{TypeName}: {logMessage}", arguments);
        }

        public void Info(Exception exception, string logMessage, params object[] arguments)
        {
            Log.Information($"{TypeName}: {exception}. Message: {logMessage}", arguments);
        }

        public void Info(IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            Log.Information($"{TypeName}: {logMessage.ToString(formatProvider)}", arguments);
        }

        public void Info(Exception exception, IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            Log.Information($"{TypeName}: {exception}. Message: {logMessage.ToString(formatProvider)}", arguments);
        }

        public void Warn(string logMessage, params object[] arguments)
        {
            // Warn maps to Serilog's Warning level.
            Log.Warning($"{TypeName}: {logMessage}", arguments);
        }

        public void Warn(Exception exception, string logMessage, params object[] arguments)
        {
            Log.Warning($"{TypeName}: {exception}. Message: {logMessage}", arguments);
        }

        public void Warn(IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            Log.Warning($"{TypeName}: {logMessage.ToString(formatProvider)}", arguments);
        }

        public void Warn(Exception exception, IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            Log.Warning($"{TypeName}: {exception}. Message: {logMessage.ToString(formatProvider)}", arguments);
        }

        public void Error(string logMessage, params object[] arguments)
        {
            // Error maps to Serilog's Error level; when an exception is given, its stack trace, if
            // it has one, ends up in the message text.
            Log.Error($"{TypeName}: {logMessage}", arguments);
        }

        public void Error(Exception exception, string logMessage, params object[] arguments)
        {
            Log.Error($"{TypeName}: {exception}. Message: {logMessage}", arguments);
        }

        public void Error(IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            Log.Error($"{TypeName}: {logMessage.ToString(formatProvider)}", arguments);
        }

        public void Error(Exception exception, IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            Log.Error($"{TypeName}: {exception}. Message: {logMessage.ToString(formatProvider)}", arguments);
        }

        public void Fatal(string logMessage, params object[] arguments)
        {
            // Fatal only writes at Serilog's Fatal level; it neither throws nor ends the process.
            Log.Fatal($"{TypeName}: {logMessage}", arguments);
        }

        public void Fatal(Exception exception, string logMessage, params object[] arguments)
        {
            Log.Fatal($"{TypeName}: {exception}. Message: {logMessage}", arguments);
        }

        public void Fatal(IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            Log.Fatal($"{TypeName}: {logMessage.ToString(formatProvider)}", arguments);
        }

        public void Fatal(Exception exception, IFormatProvider formatProvider, string logMessage, params object[] arguments)
        {
            Log.Fatal($"{TypeName}: {exception}. Message: {logMessage.ToString(formatProvider)}", arguments);
        }

        #endregion
    }

}

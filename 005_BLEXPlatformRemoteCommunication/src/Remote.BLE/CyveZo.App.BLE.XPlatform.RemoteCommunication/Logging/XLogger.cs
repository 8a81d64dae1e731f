/*
 * Adapts the XPlatform logging interface onto one Common.Logging logger: each level method puts
 * the logger's name in front of the message with the "{0}, {1}" format and passes it on. The level
 * and the Is*Enabled checks read the owning factory's LogLevel on every call, so a later change to
 * the factory's level reaches every logger it created. The write methods do not consult those
 * checks themselves.
 */
using CyveZo.XPlatform.Logging;

namespace BLE.XPlatform.RemoteCommunication.Logging {
  public class XLogger : ILogger {
    /// <summary>
    /// Kept as a reference rather than copying its level, so level changes made on the factory take
    /// effect at once.
    /// </summary>
    private XLoggerFactory owner;
    private string logName;
    private Common.Logging.ILogger logger;

    public XLogger(XLoggerFactory owner, string logName, Common.Logging.ILogger logger) {
      this.owner = owner;
      this.logName = logName;
      this.logger = logger;
    }

    public LogLevel LogLevel {
      get {
        return owner.LogLevel;
      }
    }

    public bool IsDebugEnabled {
      get {
        // True only when the factory level is not Off and is not below Debug in LogLevel's
        // declared order; the other level checks follow the same pattern.
        return owner.LogLevel != LogLevel.Off && !(owner.LogLevel < LogLevel.Debug);
      }
    }

    public bool IsErrorEnabled {
      get {
        return owner.LogLevel != LogLevel.Off && !(owner.LogLevel < LogLevel.Error);
      }
    }

    public bool IsFatalEnabled {
      get {
        return owner.LogLevel != LogLevel.Off && !(owner.LogLevel < LogLevel.Fatal);
      }
    }

    public bool IsInfoEnabled {
      get {
        return owner.LogLevel != LogLevel.Off && !(owner.LogLevel < LogLevel.Info);
      }
    }

    public bool IsTraceEnabled {
      get {
        return owner.LogLevel != LogLevel.Off && !(owner.LogLevel < LogLevel.Trace);
      }
    }

    public bool IsWarnEnabled {
      get {
        return owner.LogLevel != LogLevel.Off && !(owner.LogLevel < LogLevel.Warn);
      }
    }

    public void Debug(string message) {
      // No IsDebugEnabled check is made here, so the call is always forwarded; the output reads as
      // the name, a comma, then the message.
      logger.Debug("{0}, {1}", logName, message);
    }

    public void Debug(System.Exception ex, string message) {
      logger.Debug(ex, "{0}, {1}", logName, message);
    }

    public void Error(string message) {
      logger.Error("{0}, {1}", logName, message);
    }

    public void Error(System.Exception ex, string message) {
      logger.Error(ex, "{0}, {1}", logName, message);
    }

    public void Fatal(string message) {
      logger.Fatal("{0}, {1}", logName, message);
    }

    public void Fatal(System.Exception ex, string message) {
      logger.Fatal(ex, "{0}, {1}", logName, message);
    }

    public void Info(string message) {
      logger.Info("{0}, {1}", logName, message);
    }

    public void Info(System.Exception ex, string message) {
      logger.Info(ex, "{0}, {1}", logName, message);
    }

    public void Trace(string message) {
      logger.Trace("{0}, {1}", logName, message);
    }

    public void Trace(System.Exception ex, string message) {
      logger.Trace(ex, "{0}, {1}", logName, message);
    }

    public void Warn(string message) {
      logger.Warn("{0}, {1}", logName, message);
    }

    public void Warn(System.Exception ex, string message) {
      logger.Warn(ex, "{0}, {1}", logName, message);
    }

    public void WriteLog(LogLevel logLevel, string message) {
      // A level without a case, such as Off, matches nothing and writes nothing.
      switch (logLevel) {
      case LogLevel.Debug:
        Debug(message);
        break;
      case LogLevel.Trace:
        Trace(message);
        break;
      case LogLevel.Info:
        Info(message);
        break;
      case LogLevel.Warn:
        Warn(message);
        break;
      case LogLevel.Error:
        Error(message);
        break;
      case LogLevel.Fatal:
        Fatal(message);
        break;
      }
    }

    /// <summary>
    /// Same dispatch as the overload above, with the exception passed along to the level method.
    /// </summary>
    public void WriteLog(LogLevel logLevel, System.Exception ex, string message) {
      switch (logLevel) {
      case LogLevel.Debug:
        Debug(ex, message);
        break;
      case LogLevel.Trace:
        Trace(ex, message);
        break;
      case LogLevel.Info:
        Info(ex, message);
        break;
      case LogLevel.Warn:
        Warn(ex, message);
        break;
      case LogLevel.Error:
        Error(ex, message);
        break;
      case LogLevel.Fatal:
        Fatal(ex, message);
        break;
      }
    }
  }
}

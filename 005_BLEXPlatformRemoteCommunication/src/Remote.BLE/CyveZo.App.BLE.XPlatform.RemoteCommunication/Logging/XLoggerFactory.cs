/*
 * Creates name-prefixed loggers that all share one Common.Logging logger for this type and take
 * their enabled level from this factory's LogLevel, which starts at Off.
 */
using static Common.Logging.LogProvider;
using CyveZo.XPlatform.Logging;

namespace BLE.XPlatform.RemoteCommunication.Logging {
  public class XLoggerFactory : ILoggerFactory {
    private static readonly Common.Logging.ILogger logger = LogManager.GetLogger<XLoggerFactory>();

    public ILogger CreateLogger(string loggerName) {
      return new XLogger(this, loggerName, logger);
    }

    public LogLevel LogLevel { get; set; } = LogLevel.Off;
  }
}

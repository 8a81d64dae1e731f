/*
 * Declares a tracer contract configured through a service name, host, port and file path settings
 * and a logger factory, with operations addressed by name string.
 */
using Microsoft.Extensions.Logging;

namespace CyveZo.App.Tracing
{
    public interface ITracer
    {
        string ServiceName { get; set; }

        ITracerEnvironmentVariables EnvironmentVariables { get; set; }
        ILoggerFactory LoggerFactory { get; set; }

        void Initialize();
        void Create(string operationName);
        /// <summary>
        /// Default values come from the static type at the call site, so calls through this
        /// interface get true.
        /// </summary>
        void Start(string operationName, bool finishOnDispose = true);
        void CreateAndStart(string operationName, bool finishOnDispose = true);
        void Finish(string operationName);
        void Log(string operationName, string message);

        bool IsInitialized { get; set; }
    }

    public interface ITracerEnvironmentVariables
    {
        string Host { get; set; }
        int Port { get; set; }
        string FilePath { get; set; }
    }
}

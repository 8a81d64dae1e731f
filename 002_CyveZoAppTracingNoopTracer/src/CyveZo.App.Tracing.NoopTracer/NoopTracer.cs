/*
 * Implements ITracer with empty methods, so tracing calls run but create, start, finish or log
 * nothing; the properties only hold whatever values are assigned.
 */
using Microsoft.Extensions.Logging;

namespace CyveZo.App.Tracing
{
    public class NoopTracer : ITracer
    {
        public string ServiceName { get; set; }
        public ITracerEnvironmentVariables EnvironmentVariables { get; set; }
        public ILoggerFactory LoggerFactory { get; set; }
        public bool IsInitialized { get; set; }
        
        public void Create(string operationName)
        {
        }

        public void CreateAndStart(string operationName, bool finishOnDispose = true)
        {
        }

        public void Finish(string operationName)
        {
        }

        /// <summary>
        /// Does not set IsInitialized, which stays false unless a caller assigns it.
        /// </summary>
        public void Initialize()
        {
        }

        public void Log(string operationName, string message)
        {
        }

        public void Start(string operationName, bool finishOnDispose = true)
        {
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.ErrorHandling;
using Common.Logging;
using Xunit;

namespace SmartApp.Tests.Common
{
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// LogProvider.LogManager is static, so the manager in place before the test is kept here
        /// and put back in Dispose; otherwise a recording manager would stay installed for later
        /// tests.
        /// </summary>
        private readonly ILogManager _installed = LogProvider.LogManager;

        public void Dispose() => LogProvider.LogManager = _installed;

        /// <summary>A logger that records each call as "Level: message".</summary>
        public class RecordingLogger : DispatchProxy
        {
            public List<string> Lines;

            /// <summary>
            /// Expects the shape Level(string format, ..., object[] arguments) with the format
            /// arguments last; another shape fails the cast or finds no string.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                var message = args.OfType<string>().First();
                var arguments = (object[])args.Last();
                var exception = args.OfType<Exception>().FirstOrDefault();
                Lines.Add($"{method.Name}: {string.Format(message, arguments)}{(exception == null ? "" : " / " + exception.Message)}");
                return null;
            }
        }

        private class RecordingLogManager : ILogManager
        {
            public readonly List<string> Lines = new List<string>();

            public ILogger GetLogger(Type type)
            {
                var logger = DispatchProxy.Create<ILogger, RecordingLogger>();
                ((RecordingLogger)logger).Lines = Lines;
                return logger;
            }

            public ILogger GetLogger<T>() => GetLogger(typeof(T));
        }

        private class RecordingPresenter : IMessagePresenter
        {
            public readonly List<string> Messages = new List<string>();

            public void PresentMessage(MessageLevel level, string title, string message, IEnumerable<IResponseOption> responseOptions)
            {
                Messages.Add($"{level} {title}: {message} [{string.Join(",", responseOptions.Select(o => o.Caption))}]");
            }
        }

        [Fact]
        public void AMultipleLogManagerFansEachMessageOutToEveryLogger()
        {
            var first = new RecordingLogManager();
            var second = new RecordingLogManager();
            // The discarding manager sits between the two recorders, so fan-out must go past it to
            // reach the second.
            LogProvider.LogManager = new MultipleLogManager(first, new NullLogManager(), second);

            // "read 01-02" is BitConverter's dash-separated hex of bytes 1 and 2, so the deferred
            // argument has been evaluated by the time the line is formatted.
            LogProvider.LogManager.GetLogger<LoggingTests>().Info("read {0}", new LogArgumentDeferred(() => BitConverter.ToString(new byte[] { 1, 2 })));

            Assert.Equal(new[] { "Info: read 01-02" }, first.Lines);
            Assert.Equal(first.Lines, second.Lines);
        }

        [Fact]
        public void AnExceptionIsPresentedAtLeastAsAWarningAndLogged()
        {
            var log = new RecordingLogManager();
            LogProvider.LogManager = log;
            var presenter = new RecordingPresenter();

            new LogManager(presenter).PresentException(new InvalidOperationException("no bond"), MessageLevel.Info, LogSource.ConnectionManager);

            Assert.Equal(new[] { "Warn Error: no bond [Ok]" }, presenter.Messages);
            // Info is raised to Warn, and the exception is logged twice: once with the title and
            // message, once with an empty message plus the exception text.
            Assert.Equal(new[] { "Warn: ConnectionManager Error no bond", "Warn: ConnectionManager  / no bond" }, log.Lines);
        }
    }
}

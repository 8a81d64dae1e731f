/*
 * Shows messages to the user through an IMessagePresenter and writes each one to a shared logger
 * at the matching level. PresentException fills in defaults, raises low levels to Warn, and calls
 * PresentMessage, which uses the per-call presenter or the default one and then logs the text.
 * After that, the exception itself is logged. A failure while presenting is caught and logged at
 * Warn, so the original exception is still recorded. The IManager lifecycle hooks do nothing.
 */
using System;

namespace Common.ErrorHandling
{
    public class LogManager : IManager
    {
        /// <summary>
        /// Static, so every LogManager instance writes to the same logger, obtained once for this
        /// type.
        /// </summary>
        private static readonly Logging.ILogger logger = 
            Logging.LogProvider.LogManager.GetLogger<LogManager>();

        private readonly IMessagePresenter defaultPresenter;
        public LogManager(IMessagePresenter defaultPresenter)
        {
            // A null presenter is replaced by a presenter that discards everything, so
            // PresentMessage can always call the default without a null check.
            this.defaultPresenter = defaultPresenter ?? EmptyPresenter.Instance;
        }

        public void PresentException(Exception ex, MessageLevel level, LogSource source, string title = null,
            string message = null, System.Collections.Generic.IEnumerable<IResponseOption> responseOptions = null,
            IMessagePresenter presenter = null)
        {
            var newLevel = level;
            // Exceptions are shown and logged at Warn or higher: Trace, Debug and Info become
            // Warn, so passing Info gives Warn to both the presenter and the log.
            if ((level != MessageLevel.Warn) && (level != MessageLevel.Error) && (level != MessageLevel.Fatal))
            {
                newLevel = MessageLevel.Warn;
            }

            try
            {
                // Defaults are the title "Error", the exception's own message and a single Ok
                // option; e.g. PresentException(ex, Info, RSR) shows a Warn message titled "Error"
                // with ex.Message and one Ok choice.
                PresentMessage(newLevel, source, title ?? "Error", message ?? ex.Message, responseOptions ?? new[]{ResponseOptions.CreateOKResponseOption()}, presenter);
            }
            catch (Exception e) 
            {
                // If the presenter throws, the LogMessage call inside PresentMessage is skipped,
                // and this Warn entry under LogSource.LogManager is written in its place.
                LogError(e, MessageLevel.Warn, LogSource.LogManager, "Error presenting error message");
            }

            // Uses the caller's title, which may be null, not the "Error" default used for
            // display; when presenting succeeded, this is the second entry after the message line.
            LogError(ex, newLevel, source, title);
           
        }

        public void PresentMessage(MessageLevel level, LogSource source, string title, string message, System.Collections.Generic.IEnumerable<IResponseOption> responseOptions, IMessagePresenter presenter)
        {
            // The presenter passed for this call takes priority over the one given to the
            // constructor.
            presenter = presenter ?? defaultPresenter;

            presenter.PresentMessage(level, title, message, responseOptions );
            // Reached only when the presenter returns without throwing.
            LogMessage(level, source, title, message);
        }    

        public void LogError(Exception ex, MessageLevel level, LogSource source, string title)
        {
            // An integer cast to MessageLevel outside the six defined values matches no case and
            // produces no log entry.
            switch (level)
            {
                case MessageLevel.Debug:
                    logger.Debug(ex, "{0} {1}", source, title);
                    break;
                case MessageLevel.Trace:
                    logger.Trace(ex, "{0} {1}", source, title);
                    break;
                case MessageLevel.Info:
                    logger.Info(ex, "{0} {1}", source, title);
                    break;
                case MessageLevel.Warn:
                    logger.Warn(ex, "{0} {1}", source, title);
                    break;
                case MessageLevel.Error:
                    logger.Error(ex, "{0} {1}", source, title);
                    break;
                case MessageLevel.Fatal:
                    logger.Fatal(ex, "{0} {1}", source, title);
                    break;
            }

        }

        public void LogMessage(MessageLevel level, LogSource source, string title, string message)
        {
            // Same level-to-method mapping as LogError, but with no exception and with the message
            // text appended to source and title.
            switch (level)
            {
                case MessageLevel.Debug:
                    logger.Debug("{0} {1} {2}", source, title, message);
                    break;
                case MessageLevel.Trace:
                    logger.Trace("{0} {1} {2}", source, title, message);
                    break;
                case MessageLevel.Info:
                    logger.Info("{0} {1} {2}", source, title, message);
                    break;
                case MessageLevel.Warn:
                    logger.Warn("{0} {1} {2}", source, title, message);
                    break;
                case MessageLevel.Error:
                    logger.Error("{0} {1} {2}", source, title, message);
                    break;
                case MessageLevel.Fatal:
                    logger.Fatal("{0} {1} {2}", source, title, message);
                    break;
            }
        }       

        private class EmptyPresenter : IMessagePresenter
        {
            private EmptyPresenter()
            {
            }

            /// <summary>
            /// Lazy creates exactly one instance, even when first accessed from several threads at
            /// once; the private constructor prevents any other instance.
            /// </summary>
            private static readonly Lazy<EmptyPresenter> lazyInstance =
                new Lazy<EmptyPresenter>(() => new EmptyPresenter());

            public static IMessagePresenter Instance => lazyInstance.Value;

            public void PresentMessage(MessageLevel level, string title, string message, System.Collections.Generic.IEnumerable<IResponseOption> responseOptions)
            {
            }
        }

        /// <summary>
        /// Required by IManager; no startup or shutdown work is done here.
        /// </summary>
        public void OnManagerSystemShutdown()
        {
        }

        public void OnManagerSystemReady()
        {
        }
    }
}

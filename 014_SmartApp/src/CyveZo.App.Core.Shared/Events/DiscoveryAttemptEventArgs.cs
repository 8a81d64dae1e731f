/*
 * Carries the diagnostic configuration and sound processor family of one discovery attempt to
 * event handlers, both read-only after construction.
 */
using System;
using SmartApp.Core.Services.Connection;

namespace SmartApp.Core.Events
{
    public class DiscoveryAttemptEventArgs : EventArgs
    {
        /// <summary>
        /// Internal, so only this assembly can create these arguments.
        /// </summary>
        internal DiscoveryAttemptEventArgs(DiagnosticConfiguration configuration, SoundProcessorFamily soundProcessorFamily)
        {
            Configuration = configuration;
            SoundProcessorFamily = soundProcessorFamily;
        }

        public DiagnosticConfiguration Configuration { get; }
        public SoundProcessorFamily SoundProcessorFamily { get; }
    }
}

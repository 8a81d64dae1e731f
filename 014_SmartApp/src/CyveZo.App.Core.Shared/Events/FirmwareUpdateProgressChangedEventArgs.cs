/*
 * Wraps one firmware update progress value for a progress-changed event; the value is set once in
 * the constructor and never changes.
 */
using System;
using SmartApp.Core.Enumerations;

namespace SmartApp.Core.Events
{
    public class FirmwareUpdateProgressChangedEventArgs : EventArgs
    {
        public FirmwareUpdateProgressChangedEventArgs(FirmwareUpdateProgress firmwareUpdateProgress)
        {
            Progress = firmwareUpdateProgress;
        }

        public FirmwareUpdateProgress Progress { get; }
    }
}

/*
 * Carries the idle status and progress of a failed firmware update, and whether a rollback is
 * needed, as read-only properties on an exception.
 */
using CyveZo.App.HI;
using System;

namespace Model
{
    public class FirmwareUpdateException : Exception
    {
        public FirmwareUpdateManagerFirmwareUpdateIdleStatus IdleStatus { get; private set; }

        public FirmwareUpdateProgress FailedWithProgress { get; private set; }

        public bool RollbackRequired { get; private set; }

        /// <summary>
        /// rollbackRequired defaults to false; the base Exception gets no message here, so callers
        /// read details from the properties.
        /// </summary>
        public FirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus idleStatus, FirmwareUpdateProgress failedWithProgress, bool rollbackRequired = false)
        {
            this.IdleStatus = idleStatus;
            this.FailedWithProgress = failedWithProgress;
            this.RollbackRequired = rollbackRequired;
        }
    }
}

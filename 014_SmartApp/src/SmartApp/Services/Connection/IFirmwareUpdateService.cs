using System;
using System.Threading.Tasks;
using SmartApp.Core.Events;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Firmware update service.
    /// </summary>
    public interface IFirmwareUpdateService
    {
        /// <summary>
        /// Occurs when update progress has changed.
        /// </summary>
        event EventHandler<FirmwareUpdateProgressChangedEventArgs> UpdateProgressChanged;

        /// <summary>
        /// Occurs when percentage complete progress change.
        /// </summary>
        event EventHandler PercentageCompleteChanged;

        /// <summary>
        /// Gets a value indicating whether a firmware upgrade is in progress.
        /// </summary>
        /// <value><c>true</c> if firmware upgrade is in progress; otherwise, <c>false</c>.</value>
        bool FirmwareUpgradeIsInProgress { get; }

        /// <summary>
        /// Gets the percentage complete, of upgrading progress.
        /// </summary>
        /// <value>The percentage complete.</value>
        int PercentageComplete { get; }

        /// <summary>
        /// Performs a firmware update on the specified side asynchronically.
        /// </summary>
        /// <param name="side">side to update</param>
        Task PerformUpdateAsync(Side side);

        int FirmwareCount();
    }
}

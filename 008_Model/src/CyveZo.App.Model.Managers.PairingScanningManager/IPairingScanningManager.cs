using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.App.Model.Managers.Scanning;
using System.Threading;
using System.ComponentModel;

namespace CyveZo.App.Model.Managers
{
    public interface IPairingScanningManager : INotifyPropertyChanged
    {

        bool IsScanning { get; }

        event EventHandler<DeviceScanningStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Start scanning for pair devices.
        /// </summary>
        /// <param name="timeout">A timeout at which to stop scanning for devices.</param>
        void Start(TimeSpan timeout);

        Task<List<BleScanPair>> StartAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Stop scanning for devices.
        /// </summary>
        void Stop();
    }
}

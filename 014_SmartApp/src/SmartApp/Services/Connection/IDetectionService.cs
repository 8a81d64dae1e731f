using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Detection service interface.
    /// </summary>
    public interface IDetectionService
    {
        /// <summary>
        /// Occurs when progress changed.
        /// </summary>
        event EventHandler ProgressChanged;

        ObservableCollection<IDetectInfo> DetectedSoundProcessors { get; }

        /// <summary>
        /// Gets the current progress.
        /// </summary>
        /// <value>The current progress.</value>
        DetectionProgress CurrentProgress { get; }

        /// <summary>
        /// Starts the scanning for sound processors.
        /// </summary>
        void StartScanning();

        /// <summary>
        /// Stops the scanning and discovery.
        /// </summary>
        Task StopScanning();

        /// <summary>
        /// Bond the specified device with a given guid.
        /// </summary>
        /// <param name="leftDetectInfo">Left detect info.</param>
        /// <param name="rightDetectInfo">Right detect info.</param>
        Task CreateBond(IDetectInfo leftDetectInfo, IDetectInfo rightDetectInfo);
    }
}

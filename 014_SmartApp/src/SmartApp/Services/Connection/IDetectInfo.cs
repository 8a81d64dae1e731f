using System;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Detect data container interface.
    /// </summary>
    public interface IDetectInfo
    {
        /// <summary>
        /// Gets the side of the sound processor.
        /// </summary>
        /// <value>The side.</value>
        Side Side { get; }

        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        string DeviceName { get; }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        string Model { get; }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the other sound processor serial number, if set.
        /// </summary>
        string BilaterallyPairedToSerialNumber { get; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The id.</value>
        string OwnId { get; }

        string OtherId { get; }

        Guid Guid { get; }
    }
}

/*
 * An immutable record of one sound processor that detection found, filled once through the
 * constructor.
 */
using System;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// What detection found of a sound processor.
    /// </summary>
    public class DetectInfo : IDetectInfo
    {
        /// <summary>
        /// Every value is stored as given without checks, so null or empty strings pass through
        /// unchanged. The own and other ids and the paired serial number come only from the caller.
        /// </summary>
        public DetectInfo(Side side, string deviceName, string model, string serialNumber, string ownId, string otherId, string bilaterallyPairedToSerialNumber, Guid guid)
        {
            Side = side;
            DeviceName = deviceName;
            Model = model;
            SerialNumber = serialNumber;
            OwnId = ownId;
            OtherId = otherId;
            BilaterallyPairedToSerialNumber = bilaterallyPairedToSerialNumber;
            Guid = guid;
        }

        public Side Side { get; }
        public string DeviceName { get; }
        public string Model { get; }
        public string SerialNumber { get; }
        public string BilaterallyPairedToSerialNumber { get; }
        public string OwnId { get; }
        public string OtherId { get; }
        public Guid Guid { get; }
    }
}

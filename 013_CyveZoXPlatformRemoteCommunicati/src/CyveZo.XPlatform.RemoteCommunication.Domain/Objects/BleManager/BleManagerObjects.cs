/*
 * Message types for the BLE manager: a start-scan command that carries its parameters, a stop-scan
 * command, a response for each that can carry an error, and events for devices found, manager
 * state changes and scan state changes. The classes hold data only and derive from CommandBase,
 * ResponseBase or EventBase.
 */
using System;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager
{
    public class StartScanParameters
    {
        public TimeSpan Timeout { get; set; }

        public ScanType ScanType { get; set; }

        /// <summary>
        /// Starts as an empty array rather than null, so readers can iterate it without a check
        /// unless a sender assigns null.
        /// </summary>
        public Uuid[] ServiceIds { get; set; } = new Uuid[0];
    }

    public class StartScanCommand : CommandBase
    {
        /// <summary>
        /// Created with default parameters, a zero Timeout and the zero value of ScanType, until
        /// the sender replaces them.
        /// </summary>
        public StartScanParameters Parameters { get; set; } = new StartScanParameters();
    }

    public class StopScanCommand : CommandBase
    {
    }

    public class StartScanResponse : ResponseBase
    {
        public StartScanResponse()
        {
        }

        /// <summary>
        /// Hands the error kind and message to ResponseBase; the parameterless constructor leaves
        /// them at the base's defaults.
        /// </summary>
        public StartScanResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }
    }

    public class StopScanResponse : ResponseBase
    {
        public StopScanResponse()
        {
        }

        public StopScanResponse(ResponseErrors error, string errorMessage) : base(error, errorMessage)
        {
        }
    }

    /// <summary>
    /// A device was found (<see cref="Added"/>) or seen again by a scan.
    /// </summary>
    public class DeviceUpdateEvent : EventBase
    {
        public bool Added { get; set; }

        public Guid DeviceId { get; set; }

        public int Rssi { get; set; }

        public SignalStrength SignalStrength { get; set; }
    }

    public class BleManagerStateChangedEvent : EventBase
    {
        /// <summary>
        /// Both old and new states are sent, so a listener can act on the transition without
        /// remembering the previous state.
        /// </summary>
        public BleManagerState OldState { get; set; }

        public BleManagerState NewState { get; set; }
    }

    public class ScanStateChangedEvent : EventBase
    {
        public ScanState State { get; set; }
    }
}

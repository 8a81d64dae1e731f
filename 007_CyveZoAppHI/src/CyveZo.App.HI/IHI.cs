using System;
using System.Threading.Tasks;

namespace CyveZo.App.HI
{
    /// <summary>
    /// Property read delegate callback type
    /// </summary>
    /// <param name="property"></param>
    public delegate void PropertyChanged(IHIProperty property);

    /// <summary>
    /// Trusted bond state change callback type
    /// </summary>
    /// <param name="platform"></param>
    public delegate void TrustedBondStateChanged(IHIPlatform platform);

    /// <summary>
    /// Message integrity error callback type
    /// </summary>
    /// <param name="platform"></param>
    public delegate void MessageIntegrityCheckError(IHIPlatform platform);

    /// <summary>
    /// Trusted connection lost callback type
    /// </summary>
    /// <param name="platform"></param>
    public delegate void TrustedConnectionLost(IHIPlatform platform);

    
    /// <summary>
    /// HI property (read/write/update)
    /// </summary>
    public interface IHIProperty
    {
        /// <summary>
        /// Delegate fires when the HI platform property is updated
        /// </summary>
        event PropertyChanged OnPropertyChanged;
        /// <summary>
        /// Delegate fires when the HI platform property is written
        /// </summary>
        event PropertyChanged OnPropertyWritten;

        /// <summary>
        /// Platform containing this property
        /// </summary>
        IHIPlatform Platform { get; }
        
        /// <summary>
        /// The human friendly name of the property
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Latest data sent to, or read from, the property
        /// </summary>
        byte[] Data { get; }
        /// <summary>
        /// True if the property can be read
        /// </summary>
        bool Readable { get; }
        /// <summary>
        /// True if the property will update through notification
        /// </summary>
        bool Notifying { get; }
        /// <summary>
        /// The gatt platform characteristic UUID
        /// </summary>
        Guid UUID { get; }
        /// <summary>
        /// Set to true to prevent notifications, defaults to false. 
        /// </summary>
        bool PreventNotification { get; }

        /// <summary>
        /// Read data from this platform.
        /// </summary>
        /// <returns>A task that can be awaited. Usually returns stream data in Data</returns>
        Task<byte[]> Read();
        /// <summary>
        /// True if the property can be written to
        /// </summary>
        bool Writable { get; }
        /// <summary>
        /// Write data to this platform. 
        /// </summary>
        /// <param name="data"></param>
        /// <returns>A task that can be awaited.</returns>
        Task Write(byte[] data);

        /// <summary>
        /// Setup the platform with the gatt server input
        /// </summary>
        /// <param name="platform">Platform this property is part of</param>
        /// <param name="name">Friendly "pretty" Name of the characteristic</param>
        /// <param name="uuid">Characteristics UUID id</param>
        /// <returns></returns>
        Task Initialize(IHIPlatform platform, string name, Guid uuid);
    }
}

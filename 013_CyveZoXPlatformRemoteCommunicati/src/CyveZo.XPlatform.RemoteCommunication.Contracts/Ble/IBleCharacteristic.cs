/*
 * Contract for one GATT characteristic: its UUID, value, owning service, descriptors and
 * capability flags, plus async read, write, descriptor discovery, and switches for notifications
 * and indications. Incoming data arrives through NotificationReceived or IndicationReceived, and
 * each event carries this characteristic and the received bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    public interface IBleCharacteristic
    {
        Uuid Uuid { get; }

        IReadOnlyCollection<byte> Value { get; }

        IBleService Service { get; }

        IReadOnlyList<IBleDescriptor> Descriptors { get; }

        bool CanRead { get; }

        bool CanWrite { get; }

        bool CanWriteWithoutResponse { get; }

        bool CanNotify { get; }

        bool CanIndicate { get; }

        /// <summary>
        /// Reports the current subscription state, which EnableNotifications and
        /// DisableNotifications change.
        /// </summary>
        bool NotificationsEnabled { get; }

        bool IndicationsEnabled { get; }

        CharProperties Properties { get; }

        event EventHandler<NotificationReceivedEventArgs> NotificationReceived;

        event EventHandler<IndicationReceivedEventArgs> IndicationReceived;

        Task EnableNotifications();

        Task DisableNotifications();

        Task EnableIndications();

        Task DisableIndications();

        Task<IEnumerable<IBleDescriptor>> DiscoverDescriptors(params Uuid[] uuids);

        Task<byte[]> Read();

        /// <summary>
        /// writeWithoutResponse chooses a write without acknowledgement, matching the
        /// WriteWithoutResponse property, instead of a normal write.
        /// </summary>
        Task Write(byte[] value, bool writeWithoutResponse);
    }
}

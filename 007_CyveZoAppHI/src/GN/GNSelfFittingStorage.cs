/*
 * Reads and writes a 512-byte storage area on the instrument in chunks of at most 250 bytes at
 * even offsets. Each request starts with a 4-byte header: the operation code, 0x00, then the
 * offset in little-endian order; writes append the data after it. Both operations take one
 * AsyncLock, so only one request is in flight at a time. A read hooks GetCompletion to
 * OnPropertyChanged and awaits a TaskCompletionSource, which the next notification fills or
 * Disconnected fails.
 */
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using CyveZo.App.HI.Platform;
using System;

namespace CyveZo.App.HI.GN
{
    public class GNSelfFittingStorage : PlatformProperty
    {
        private readonly AsyncLock _setlock = new AsyncLock();
        private TaskCompletionSource<byte[]> _storageCompletion;

        private enum GNSelfFittingOperation : int
        {
            ReadOperation = 0x01,
            WriteOperation = 0x02,
            FinalizeOperation = 0x03
        }

        // Capacity
        public static int TotalLength { get { return 0x200; } } // 512 bytes
        public static int BucketLength { get { return 0xfa; } } // 250 bytes

        /// <summary>
        /// The offset must be even, and the data must be 2 to 250 bytes of even length that fits
        /// within 512. For example, offset 400 with 112 bytes fits, while 114 bytes would reach 514
        /// and is rejected.
        /// </summary>
        public static void ValidateSetArguments(int offset, byte[] data)
        {
            ValidateOffsetArgument(offset);
            if (data.Length > BucketLength)
            {
                throw new System.ArgumentException("data's size is max 250");
            }
            if ((offset + data.Length) > TotalLength)
            {
                throw new System.ArgumentException("data cannot fit in the instrument storage, max is 512");
            }
            if (data.Length == 0)
            {
                throw new System.ArgumentException("data's size must not be empty");
            }
            if ((data.Length & 0x01) != 0)
            {
                throw new System.ArgumentException("data's size must be even");
            }
        }

        public static void ValidateOffsetArgument(int offset)
        {
            if ((offset & 0x01) != 0)
            {
                throw new System.ArgumentException("index must be even");
            }
        }

        public async Task SetStorage(int offset, byte[] data)
        {
            ValidateSetArguments(offset, data);

            using (await _setlock.LockAsync())
            {
                // For example, offset 0x0102 gives the header bytes 02 00 02 01, followed by the
                // data.
                await Write(new byte[] { (byte)GNSelfFittingOperation.WriteOperation, 0x00, (byte)(offset & 0xff), (byte)((offset >> 8) & 0xff) }.Concat(data).ToArray());
            }
        }

        public async Task<byte[]> GetStorage(int offset)
        {
            ValidateOffsetArgument(offset);

            using (await _setlock.LockAsync())
            {
                _storageCompletion = new TaskCompletionSource<byte[]>();

                // The handler is attached before the request is written, so a reply that arrives
                // at once is not missed.
                OnPropertyChanged += GetCompletion;

                try
                {
                    await Write(new byte[] { (byte)GNSelfFittingOperation.ReadOperation, 0x00, (byte)(offset & 0xff), (byte)((offset >> 8) & 0xff) });
                    // The first property change after the write completes this task with its Data.
                    // There is no timeout here, so the call waits for a notification or a
                    // disconnect.
                    return await _storageCompletion.Task;
                }
                finally
                {
                    // A null field tells Disconnected that no read is pending.
                    _storageCompletion = null;
                    OnPropertyChanged -= GetCompletion;
                }
            }
        }

        private void GetCompletion(IHIProperty prop)
        {
            _storageCompletion.SetResult(prop.Data);
        }

        internal override void Disconnected()
        {
            base.Disconnected();
            // Fails a pending read so that GetStorage throws instead of waiting indefinitely.
            _storageCompletion?.TrySetException(new global::BLE.BLEDeviceDisconnectedException(platform.Device, "While waiting for data written to storage"));
        }
    }
}

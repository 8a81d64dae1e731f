/*
 * Reads an Advanced Data Logging record that arrives as a series of notifications. InternalRead
 * writes 0x01 to start the transfer, then waits up to 6000 ms on a DelayWait. CollectADL is hooked
 * to OnPropertyChanged on the first Read. It appends each notification to a buffer sized from a
 * length header, and it releases the wait when the buffer is full, on malformed data, or on an
 * exception. The fields pointer, adl, succeeded and ongoing are shared by both halves, and
 * Disconnected interrupts the wait.
 */
using CyveZo.App.HI.Platform;
using System.Threading.Tasks;
using Common;
using System;
using BLE;
using Common.Logging;

namespace CyveZo.App.HI.GN
{
    public class GNReadADL : PlatformProperty
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNReadADL>();

        /// <summary>
        /// The timestamp for this log.
        /// </summary>
        /// <remarks>
        /// <para>The timestamp is captured when reading the ADL (Advanced
        /// Data Logging) from the hearing instrument.</para>
        /// </remarks>
        public ushort Timestamp { get; internal set; }

        DelayWait adlRead;
        int pointer;
        byte[] adl;


        /// <summary>Initializes this object for the specified platform.</summary>
        /// <remarks>Overridden by derived classes</remarks>
        /// <param name="platform">The platform that this object is going to be used with.</param>
        /// <param name="uuid">The UUID for the property</param>
        /// <returns>Task to wait on if using asynchronously.</returns>
        public override Task Initialize(IHIPlatform platform, string name, System.Guid uuid = default(System.Guid))
        {
            // The waiter is bound to the platform's device so Disconnected can interrupt it, and
            // Initialize must run before InternalRead or CollectADL use it.
            adlRead = new DelayWait(platform.Device);
            return base.Initialize(platform, name, uuid);
        }


        bool initialized;
        public override Task<byte[]> Read()
        {
            // The collector is attached only once, on the first Read, so notifications that arrive
            // before any Read are not assembled.
            if (!initialized)
            {
                initialized = true;
                OnPropertyChanged += CollectADL;
            }

            return base.Read();
        }

        bool succeeded;
        bool ongoing;
        public async override Task<byte[]> InternalRead()
        {
            // Only one transfer may run at a time; a second call while one is pending throws
            // instead of resetting the shared buffer under the first.
            if (!ongoing)
            {
                ongoing = true;
                pointer = 0;
                try
                {
                    succeeded = false;

                    // Start reading
                    await InternalWrite(new byte[] { 0x01 });

                    // Wait for message
                    await adlRead.Delay(6000);
                    // Only CollectADL sets succeeded, and only on a complete record, so a timeout,
                    // an abort or an interrupt all lead to this exception.
                    if (!succeeded)
                    {
                        throw new BLEDeviceException(platform.Device, "Failed reading ADL");
                    }
                }
                finally
                {
                    // Clearing pointer here makes the next notification be parsed as a fresh
                    // header, even after a failed or timed-out transfer.
                    pointer = 0;
                    ongoing = false;
                }
            }
            else
            {
                throw new BLEDeviceException(platform.Device, "ADL is already being retrieved");
            }

            // By now internalData holds the payload that CollectADL trimmed, not the last raw
            // chunk.
            return internalData;
        }

        void CollectADL(IHIProperty property)
        {
            try
            {
                // A pointer of 0 marks the first chunk, which carries the 4-byte header.
                if (pointer == 0)
                {
                    // Minimum length
                    if (internalData.Length < 4)
                    {
                        AbortADL();
                        return;
                    }

                    // Bytes 0–1 are a little-endian count of the bytes that follow them. For
                    // example, 0x10, 0x00 gives 16, so the buffer is 18 bytes including the length
                    // field. Bytes 2–3 hold the timestamp in the same order.
                    int length = ((internalData[1] & 0xFF) << 8) | internalData[0];
                    if (length < 2)
                    {
                        AbortADL();
                        return;
                    }

                    adl = new byte[length + 2];

                    Timestamp = (ushort)(((internalData[3] & 0xFF) << 8) | internalData[2]);
                }

                // Rejects a chunk that would overrun the buffer, and also any later chunk after an
                // abort has cleared adl.
                if (adl == null || internalData.Length > adl.Length - pointer)
                {
                    AbortADL();
                    return;
                }

                internalData.CopyTo(adl, pointer);
                pointer += internalData.Length;

                // Receive data until everything is read
                if (pointer == adl.Length)
                {
                    pointer = 0;
                    internalData = new byte[adl.Length - 4];
                    Array.Copy(adl, adl.Length - internalData.Length, internalData, 0, internalData.Length);

                    logger.Trace("Got ADL {0} : {1}", 
                        internalData.Length, 
                        new LogArgumentDeferred(() => BitConverter.ToString(internalData)));

                    succeeded = true;
                    adlRead.Continue();
                }
            }
            catch (Exception)
            {
                // Releasing the waiter first lets InternalRead fail at once instead of sitting out
                // the full 6000 ms.
                adlRead.Continue();
                throw;
            }
        }

        private void AbortADL()
        {
            // Resets the buffer state and wakes InternalRead without setting succeeded, so the
            // pending read fails.
            logger.Trace("Discarding malformed ADL data");
            pointer = 0;
            adl = null;
            adlRead.Continue();
        }

        internal override void Disconnected()
        {
            base.Disconnected();
            // A pending InternalRead wakes up and then throws, because no record was completed.
            adlRead.Interrupt();
        }

        public override bool PreventNotification
        {
            get
            {
                return false;
            }
        }

        public override string ToString()
        {
            return "Advanced Data Logging";
        }

        public void UnitTest_SetTimestamp(ushort timestamp)
        {
            // Lets tests set Timestamp, whose setter is otherwise internal.
            Timestamp = timestamp;
        }
    }
}

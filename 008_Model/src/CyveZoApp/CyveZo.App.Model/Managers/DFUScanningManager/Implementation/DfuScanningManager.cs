/*
 * Waits for a BLE advertisement that matches a given hearing instrument and returns the
 * advertising device, with one scanner shared among concurrent waits. Each waiting instrument owns
 * a TaskCompletionSource in a concurrent map. The scan callback matches each advertisement against
 * the map's keys and completes the matching source. A wait ends with the device, or with null on
 * cancellation, and its entry is then removed; scanning stops once the map is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BLE;
using Model;

namespace CyveZo.App.Model.Managers.DFUScanningManager.Implementation
{
    public class DfuScanningManager : IDfuScanningManager
    {
        /// <summary>
        /// Record type byte that marks the complete device id inside fitting data.
        /// </summary>
        private const byte CompleteDeviceIdDataId = 18;

        private readonly IBLEManager _bleManager;
        /// <summary>
        /// One pending result per instrument; the keys are what advertisements are matched against,
        /// and an empty map means no one is waiting.
        /// </summary>
        private readonly ConcurrentDictionary<IHearingInstrument, TaskCompletionSource<IBLEDevice>> _scanningInstruments;

        public DfuScanningManager(IBLEManager bleManager)
        {
            _bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _scanningInstruments = new ConcurrentDictionary<IHearingInstrument, TaskCompletionSource<IBLEDevice>>();
        }

        public void StopAllDfuScanning()
        {
            // Iterates over a snapshot because each StopDfuScanning call removes entries from the
            // map.
            foreach (var hearingInstrument in _scanningInstruments.Keys.ToList())
            {
                StopDfuScanning(hearingInstrument);
            }
        }

        public void StopDfuScanning(IHearingInstrument hearingInstrument)
        {
            if (hearingInstrument == null)
            {
                return;
            }

            // Only the call that removes the entry cancels it, so a repeated stop for the same
            // instrument does nothing.
            if (_scanningInstruments.TryRemove(hearingInstrument, out var tcs))
            {
                tcs.TrySetCanceled();

                // The scanner keeps running while any other instrument is still waiting.
                if (_scanningInstruments.IsEmpty)
                {
                    _bleManager.StopScanning();
                }
            }
        }

        public async Task<IBLEDevice> StartDfuScanning(IHearingInstrument hearingInstrument, CancellationToken cancellationToken)
        {
            var newScan = false;

            var tcs = _scanningInstruments
                .GetOrAdd(hearingInstrument ?? throw new ArgumentNullException(nameof(hearingInstrument)), _ =>
                {
                    // Runs only when the instrument was not already waiting; a second caller gets
                    // the existing task and does not call StartScanning again.
                    newScan = true;
                    return new TaskCompletionSource<IBLEDevice>();
                });

            using(cancellationToken.Register(() => tcs.TrySetCanceled()))
            {
                if (newScan)
                {
                    _bleManager.StartScanning(FoundScannedDevice, new List<Guid> { BLEConstants.DFUService });
                }

                try
                {
                    return await tcs.Task;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation, whether from the token or from StopDfuScanning, yields null
                    // instead of an exception.
                    return null;
                }
                finally
                {
                    // Removes the entry after success as well, so the map holds only pending
                    // waits.
                    StopDfuScanning(hearingInstrument);
                }
            }
        }

        private void FoundScannedDevice(IBLEDevice device, BLEAdvertisementPackage advertisementPackage, int rssi)
        {
            if (advertisementPackage == null)
            {
                return;
            }

            var hearingInstrument = _scanningInstruments.Keys.FirstOrDefault(hi => advertisementPackage.CompleteDeviceId == GetCompleteDeviceIDFromFittingData(hi.FittingData) || advertisementPackage.SerialnumberAsLong == hi.Info.SerialNumberAsLong);
          
            if (hearingInstrument == null)
            {
                return;
            }

            // The entry may have been removed since the key lookup; TrySetResult ignores an
            // already finished source.
            if (_scanningInstruments.TryGetValue(hearingInstrument, out var tcs))
            {
                tcs.TrySetResult(device);
            }
        }

        /// <summary>
        /// Walks length-type records from index 4; for bytes [9, 18, d0..d7], dataLength is 9, the
        /// type at index 5 is 18, and the id is read from the eight bytes at index 6.
        /// </summary>
        private ulong? GetCompleteDeviceIDFromFittingData(byte[] fittingData)
        {
            if (fittingData == null)
            {
                return null;
            }

            int i;
            //skip index 0 because it is the length of the entire packet.
            //skip index 1 because it is the header
            //skip index 2 because it is firmware version
            //skip index 3 because it is flags
            for (i = 4; i < fittingData.Length; )
            {
                //next byte after is length of data. 1 byte overhead for length not counteed
                int dataLength = fittingData[i++];

                //protection from ending up outside the array if data is bad.
                if (i == fittingData.Length)
                {
                    return null;
                }
                var type = fittingData[i];
                if (type == CompleteDeviceIdDataId)
                {
                    return BitConverter.ToUInt64(fittingData, i + 1);
                }
                // i points at the type byte, and the length counts that byte, so this lands on the
                // next record's length.
                i += dataLength;
            } 
            return null;
        }
    }
}

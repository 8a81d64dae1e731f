using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BLE;
using Serilog;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Finds the sound processors nearby. A GN hearing instrument that advertises is listed with its side, network ids and
    /// serial number from its advertisement, once its model number is read from its Device Information service (reading
    /// data), and with the serial number of its partner when the partner (whose own id is its other id) was found before;
    /// bonding the chosen ones pairs them with the phone.
    /// </summary>
    public class DetectionService : IDetectionService
    {
        /// <summary>
        /// The Bluetooth Model Number String characteristic (0x2A24), written in its 128-bit base
        /// UUID form.
        /// </summary>
        private static readonly Guid ModelNumberCharacteristic = new Guid("00002A24-0000-1000-8000-00805F9B34FB");
        private const int ConnectTimeoutInMilliseconds = 10000;

        private readonly IBLEManager bleManager;
        /// <summary>
        /// Devices already handled in the current scan. Without it, every advertisement from the
        /// same device would trigger another read.
        /// </summary>
        private readonly HashSet<Guid> foundDevices = new HashSet<Guid>();

        public DetectionService(IBLEManager bleManager)
        {
            this.bleManager = bleManager;
        }

        public event EventHandler ProgressChanged;

        public ObservableCollection<IDetectInfo> DetectedSoundProcessors { get; } = new ObservableCollection<IDetectInfo>();

        public DetectionProgress CurrentProgress { get; private set; }

        public void StartScanning()
        {
            // A new scan forgets the earlier results, so every device is read again.
            foundDevices.Clear();
            DetectedSoundProcessors.Clear();
            SetProgress(DetectionProgress.Searching);
            bleManager.StartScanning(HandleFoundDevice, new List<Guid> { BLEConstants.GNService });
        }

        public Task StopScanning()
        {
            bleManager.StopScanning();
            SetProgress(DetectionProgress.Idle);
            return Task.CompletedTask;
        }

        public async Task CreateBond(IDetectInfo leftDetectInfo, IDetectInfo rightDetectInfo)
        {
            // A null side is skipped, so a single side can be bonded. Left is bonded before right,
            // and a failure on the left stops before the right is tried.
            foreach (var detectInfo in new[] { leftDetectInfo, rightDetectInfo }.Where(d => d != null))
            {
                var device = bleManager.CreateDevice(detectInfo.Guid);
                // A device that is already bonded is left alone; a bond attempt ending in any
                // state other than Bonded throws.
                if (device.BondedState != BLEBondState.Bonded && await device.CreateBond() != BLEBondState.Bonded)
                {
                    throw new BLEDeviceException(device, $"{detectInfo.DeviceName} did not bond");
                }
            }
        }

        private async void HandleFoundDevice(IBLEDevice device, BLEAdvertisementPackage advertisement, int rssi)
        {
            // Skips advertisements without a serial number, results arriving after StopScanning
            // has set Idle, and devices already handled. HashSet.Add returns false for a duplicate
            // and records a new device in the same step.
            if (advertisement?.Serialnumber == null || CurrentProgress == DetectionProgress.Idle || !foundDevices.Add(device.UUID))
            {
                return;
            }

            try
            {
                SetProgress(DetectionProgress.ReadingData);
                var model = await ReadModelNumber(device);
                // An OtherNetworkId of 0 means no partner. Ids are written as 8 uppercase hex
                // digits, e.g. 0x1A2B gives "00001A2B", the same form as OwnId, so the two compare
                // as strings.
                var otherId = advertisement.OtherNetworkId == 0 ? string.Empty : advertisement.OtherNetworkId.ToString("X8");
                // Only a partner found earlier is linked; the device found first of a pair never
                // gets its partner's serial number.
                var partner = DetectedSoundProcessors.FirstOrDefault(d => otherId != string.Empty && d.OwnId == otherId);
                DetectedSoundProcessors.Add(new DetectInfo(advertisement.IsLeftSide ? Side.Left : Side.Right, device.Name, model,
                    advertisement.SerialnumberAsLong.ToString(), advertisement.OwnNetworkId.ToString("X8"),
                    otherId, partner?.SerialNumber ?? string.Empty, device.UUID));
            }
            catch (BLEDeviceException e)
            {
                Log.Logger.Warning("Could not read the model of {Device}: {Message}", device.UUID, e.Message);
                // Removing the id lets a later advertisement from the same device retry the read.
                foundDevices.Remove(device.UUID);
            }
            finally
            {
                // Returns to Searching only if still ReadingData, so a StopScanning during the
                // read leaves the progress at Idle.
                if (CurrentProgress == DetectionProgress.ReadingData)
                {
                    SetProgress(DetectionProgress.Searching);
                }
            }
        }

        private static async Task<string> ReadModelNumber(IBLEDevice device)
        {
            if (await device.Connect(ConnectTimeoutInMilliseconds, false) != BLEDeviceState.Connected)
            {
                throw new BLEDeviceException(device, "not connected");
            }
            try
            {
                var service = (await device.DiscoverServices(new List<Guid> { BLEConstants.DeviceInformation })).SingleOrDefault()
                    ?? throw new BLEDeviceException(device, "no device information service");
                var modelNumber = (await service.DiscoverCharacteristics(new List<Guid> { ModelNumberCharacteristic })).SingleOrDefault()
                    ?? throw new BLEDeviceException(device, "no model number characteristic");
                await modelNumber.Read();
                // Trailing NUL characters are removed, so a padded value reads as plain text.
                return Encoding.UTF8.GetString(modelNumber.Data).TrimEnd('\0');
            }
            finally
            {
                // Disconnects even when discovery or the read fails; a failed connect throws
                // before this point, so there is nothing to release then.
                await device.Disconnect();
            }
        }

        private void SetProgress(DetectionProgress progress)
        {
            // ProgressChanged is raised only when the value actually changes.
            if (CurrentProgress != progress)
            {
                CurrentProgress = progress;
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

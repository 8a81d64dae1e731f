/*
 * Bonds the hearing instruments of a scanned pair when the pair needs it, and lets subclasses
 * report pairing changes through OnPairingChangedEvent. Bonding runs only if either side is
 * random-resolvable or P4P5. The left side is bonded before the right, and in a binaural pair the
 * right side waits BLEConstants.BondingDelay when the left side had to bond just now.
 */
using BLE;
using Common.Logging;
using CyveZo.App.Model.Managers.Scanning;
using Persistence;
using CyveZo.App.Tracing;
using System;
using System.Threading.Tasks;
using Model;

namespace CyveZo.App.Model.PairingProvider
{
    public abstract class BasePairingProvider : IPairingProvider
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<BasePairingProvider>();

        /// <summary>
        /// Static, so every new provider replaces the manager used by all instances. The static
        /// BondDeviceAsync relies on it.
        /// </summary>
        private static IPersistenceManager _persistenceManager;

        public event EventHandler OnPairingChanged;

        protected BasePairingProvider(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
        }

        /// <summary>
        /// Subclasses override this. The base reports None, which DeviceCount maps to 0.
        /// </summary>
        public virtual PairingConfiguration Configuration => PairingConfiguration.None;

        protected void OnPairingChangedEvent()
        {
            OnPairingChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task CreateBondAsync(BleScanPair bleScanPair)
        {
            if (!IsBondingRequired(bleScanPair))
            {
                return;
            }

            // True only when the left device was not bonded and a new bond succeeded.
            var leftDelayBonding = false;
            if (bleScanPair.LeftHearingInstrument?.Device != null)
            {
                leftDelayBonding = await BondDeviceAsync(bleScanPair.LeftHearingInstrument.Device);
            }

            if (bleScanPair.RightHearingInstrument?.Device != null)
            {
                if (bleScanPair.Configuration == HearingSystemConfiguration.Binaural && leftDelayBonding)
                {
                    // Delay bonding if right and left is bonded at the same time, because it will stuck in the bonding proc.
                    await Task.Delay(BLEConstants.BondingDelay);
                }

                // If bonding the left side threw, this line is never reached, because the
                // exception leaves CreateBondAsync.
                await BondDeviceAsync(bleScanPair.RightHearingInstrument.Device);
            }
        }

        private static bool IsBondingRequired(BleScanPair bleScanPair)
        {
            return bleScanPair.LeftHearingInstrument?.IsRandomResolvable == true ||
                   bleScanPair.RightHearingInstrument?.IsRandomResolvable == true ||
                   bleScanPair.LeftHearingInstrument?.IsP4P5 == true ||
                   bleScanPair.RightHearingInstrument?.IsP4P5 == true;
        }

        /// <summary>
        /// Returns true after creating a new bond and false when the device was already bonded.
        /// Only the already-bonded case saves the bond state and writes the trace line. Throws
        /// BondingFailedException if CreateBond ends in any state other than BONDED.
        /// </summary>
        private static async Task<bool> BondDeviceAsync(IBLEDevice device)
        {
            if (device.BondedState != BLEBondState.BONDED)
            {
                if (await device.CreateBond() != BLEBondState.BONDED)
                {
                    throw new BondingFailedException();
                }

                return true;
            }

            _persistenceManager.SetDeviceBondState(device.BondedState, device.UUID);
            Logger.Trace($"{device.UUID} bonding completed");
            return false;
        }
    }
}

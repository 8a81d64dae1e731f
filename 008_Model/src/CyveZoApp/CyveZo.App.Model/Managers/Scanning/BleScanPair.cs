/*
 * Holds a left and a right scanned hearing instrument with a device name. Assigning Configuration
 * checks each side that the configuration requires: a side held as an InCompleteBleScanHiItem
 * placeholder is marked missing, and the whole pair is marked incomplete. PairRssi averages
 * whichever sides report an RSSI, and equality compares the two sides' Uuids.
 */
using System;
using Model;

namespace CyveZo.App.Model.Managers.Scanning
{
    public class BleScanPair : IEquatable<BleScanPair>
    {
        public BleScanPair(BleScanHiItem leftHearingInstrument, BleScanHiItem rightHearingInstrument, string deviceName)
        {
            LeftHearingInstrument = leftHearingInstrument;
            RightHearingInstrument = rightHearingInstrument;
            DeviceName = deviceName;
        }

        public BleScanHiItem LeftHearingInstrument { get; }

        public BleScanHiItem RightHearingInstrument { get; }
        
        public virtual string DeviceName { get; }

        private string ModelNumber { get;  } = "N/A";

        private HearingSystemConfiguration _configuration;
        public virtual HearingSystemConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
            set
            {
                _configuration = value;
                // Validation runs on every assignment. It only ever sets IsMissing to true and
                // IsComplete to false; nothing here changes them back.
                ValidateConfiguration();
            }
        }

        public float PairRssi
        {
            get { return CalculatedRssi(); }
        }

        /// <summary>
        /// Defaults to true, so a pair whose Configuration is never assigned counts as complete.
        /// </summary>
        public virtual bool IsComplete { get; private set; } = true;

        public bool IsP4P5Instruments
        {
            get { return LeftHearingInstrument.IsP4P5 || RightHearingInstrument.IsP4P5; }
        }

        private void ValidateConfiguration()
        {
            // A value that matches none of the cases leaves both sides and IsComplete unchanged.
            switch (Configuration)
            {
                case HearingSystemConfiguration.Binaural:
                    if (LeftHearingInstrument is InCompleteBleScanHiItem)
                    {
                        LeftHearingInstrument.IsMissing = true;
                        IsComplete = false;
                    }

                    if (RightHearingInstrument is InCompleteBleScanHiItem)
                    {
                        RightHearingInstrument.IsMissing = true;
                        IsComplete = false;
                    }

                    break;
                case HearingSystemConfiguration.MonauralLeft:
                    if (LeftHearingInstrument is InCompleteBleScanHiItem)
                    {
                        LeftHearingInstrument.IsMissing = true;
                        IsComplete = false;
                    }

                    break;
                case HearingSystemConfiguration.MonauralRight:
                    if (RightHearingInstrument is InCompleteBleScanHiItem)
                    {
                        RightHearingInstrument.IsMissing = true;
                        IsComplete = false;
                    }

                    break;
            }
        }

        public override int GetHashCode()
        {
            return (LeftHearingInstrument.GetHashCode() + RightHearingInstrument.GetHashCode());
        }

        /// <summary>
        /// Example: left -50 and right -70 give (-50 + -70) / 2 = -60; only left -50 gives -50;
        /// neither side gives 0, because count stays zero and the division is skipped.
        /// </summary>
        private float CalculatedRssi()
        {
            var count = 0.0f;
            var result = 0.0f;

            var leftRssi = LeftHearingInstrument?.Rssi;
            var rightRssi = RightHearingInstrument?.Rssi;

            if (leftRssi.HasValue)
            {
                result += leftRssi.Value;
                count++;
            }

            if (rightRssi.HasValue)
            {
                result += rightRssi.Value;
                count++;
            }

            if (count > 0)
            {
                result = result/count;
            }
            
            return result;
        }

        /// <summary>
        /// Uuids are compared side by side, so a pair with its sides swapped is not equal. Name,
        /// configuration and RSSI play no part.
        /// </summary>
        public bool Equals(BleScanPair other)
        {
            if (other == null)
            {
                return false;
            }

            return Equals(LeftHearingInstrument.Uuid, other.LeftHearingInstrument.Uuid) &&
                     Equals(RightHearingInstrument.Uuid, other.RightHearingInstrument.Uuid);
        }

        /// <summary>
        /// True when either side's Uuid matches.
        /// </summary>
        public bool ContainsDevice(Guid deviceUuid)
        {
            return deviceUuid == LeftHearingInstrument.Uuid || deviceUuid == RightHearingInstrument.Uuid;
        }
    }
}

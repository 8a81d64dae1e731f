/*
 * Keeps the device state as a seven-bit vector over a one-byte buffer. Every assignment to Data
 * that carries exactly one byte is wrapped into that vector, and each flag property reads one bit
 * through State. ReadPattern returns State after Read completes.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.Platform;
using Common;

namespace CyveZo.App.HI.GN
{
    public class GNHiState : PlatformProperty
    {
        public GNHiState() { }

        /// <summary>
        /// Each access builds a new BitVector from the held pattern, so every flag property
        /// re-evaluates it on each call.
        /// </summary>
        public BitVector State
        {
            get
            {
                return new BitVector(bitPattern);
            }
        }

        public async Task<BitVector> ReadPattern()
        {
            await Read();
            return State;
        }

        public override byte[] Data
        {
            get
            {
                return base.Data;
            }

            // Values that are not exactly one byte still reach the base Data, but they leave the
            // bit pattern unchanged, so State keeps the previous bits.
            internal set
            {
                if (value != null && value.Length == 1)
                    bitPattern.Wrap(value);
                base.Data = value;
            }
        }

        public bool HostConnected
        {
            get
            {
                return State[0];
            }
        }

        public bool InCharger
        {
            get 
            {
                // Bit 5 carries the "In charg." label; flag properties are not declared in bit
                // order.
                return State[5];
            }
        }

        public bool IsCharging
        {
            get
            {
                return State[1];
            }
        }

        public bool InMaintenance
        {
            get
            {
                return State[6];
            }
        }

        public bool FittingEnabled
        {
            get
            {
                return State[2];
            }
        }

        public bool StreamingAudio
        {
            get
            {
                return State[3];
            }
        }

        public bool InDFUMode
        {
            get
            {
                return State[4];
            }
        }

        public override string ToString()
        {
            return State.ToString();
        }

        /// <summary>
        /// Label n names bit n, and the properties above read the same indices, for example 1 for
        /// charging and 6 for maintenance.
        /// </summary>
        private BitVector bitPattern = new BitVector(new byte[1], 7, new [] {"Host conn", "Charging", "Fit allow", "Streaming", "In DFU", "In charg.", "Maintenance"});
    }
}

/*
 * Models a hearing instrument's equalizer settings: bass, middle and treble bands, frequency
 * selectors and per-band gain handles. All of it is kept in one wrapped GainInfoBLE value. The
 * three-argument constructor builds the bass/treble/cutoff layout with step 1. The handle-taking
 * constructors build the bass/middle/treble/crossover layout with step 4 and require 9 or 10
 * handles. Default picks a layout from the instrument info. Band setters all pass through
 * ConvertGainBandValueToValidIncrement. Equality, hashing and the GainData bytes all come from the
 * wrapped value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Extentions;
using CyveZo.App.HI.BaseTypes;

namespace Model
{
    public class GainInfo
    {
        /// <summary>
        /// Stored as a byte in gainInfoBLE. 0 means off, and each higher value selects the next
        /// cutoff, from 250 Hz up to 6000 Hz.
        /// </summary>
        public enum CutoffFrequencySelectorType
        {
            FreqOff          = 0,
            Freq250Hz        = 1,            
            Freq500Hz        = 2,            
            Freq750Hz        = 3,            
            Freq1000Hz       = 4,            
            Freq1500Hz       = 5,            
            Freq2000Hz       = 6,            
            Freq3000Hz       = 7,            
            Freq4000Hz       = 8,            
            Freq6000Hz       = 9,
        }
        public const CutoffFrequencySelectorType CutoffFrequencySelectorDefaultValue = CutoffFrequencySelectorType.Freq1500Hz;

        /// <summary>
        /// Zero-based, unlike the cutoff enum. Freq0Hz and the Crossover* names are aliases that
        /// share the Freq* numbers, so after a cast from the stored byte they cannot be told apart.
        /// </summary>
        public enum CrossoverFrequencySelectorType
        {
            Freq250Hz    = 0,
            Freq500Hz    = 1,        
            Freq750Hz    = 2,        
            Freq1000Hz   = 3,        
            Freq1500Hz   = 4,        
            Freq2000Hz   = 5,        
            Freq3000Hz   = 6,        
            Freq4000Hz   = 7,        
            Freq6000Hz   = 8,
            Freq0Hz      = Freq250Hz,
            Crossover250Hz = Freq250Hz,
            Crossover500Hz = Freq500Hz,
            Crossover750Hz = Freq750Hz,
            Crossover1000Hz = Freq1000Hz,
            Crossover1500Hz = Freq1500Hz,
            Crossover2000Hz = Freq2000Hz,
            Crossover3000Hz = Freq3000Hz,
            Crossover4000Hz = Freq4000Hz,
            Crossover6000Hz = Freq6000Hz
        }
        public const CrossoverFrequencySelectorType CrossoverLowFrequencySelectorDefaultValue  = CrossoverFrequencySelectorType.Freq1000Hz;
        public const CrossoverFrequencySelectorType CrossoverHighFrequencySelectorDefaultValue = CrossoverFrequencySelectorType.Freq3000Hz;

        public const int GainBandMinValue = -24;
        public const int GainBandMaxValue = 24;
        public const int GainBandDefaultValue = 0;

        /// <summary>
        /// Raw units per step: 1 for the bass/treble/cutoff layout and 4 for the handle layout.
        /// ConvertGainBandValueTodB divides raw values by 4.
        /// </summary>
        private const byte GainBandValueIncrementP4P5 = 1;
        private const byte GainBandValueIncrementP6 = 4;
        /// <summary>
        /// Set once by whichever constructor runs. It decides whether
        /// ConvertGainBandValueToValidIncrement rescales its input.
        /// </summary>
        public byte GainBandValueIncrement { get; }

        /// <summary>
        /// The band, selector and handle properties all read and write this value. Reset replaces
        /// it wholesale.
        /// </summary>
        private GainInfoBLE gainInfoBLE;

        public int Bass
        {
            get { return gainInfoBLE.Bass; }
            set { gainInfoBLE.Bass = ConvertGainBandValueToValidIncrement(value); }
        }

        public bool MiddleSupported
        {
            get { return gainInfoBLE.MiddleSupported; }
        }

        public int Middle
        {
            get { return gainInfoBLE.Middle; }
            set { gainInfoBLE.Middle = ConvertGainBandValueToValidIncrement(value); }
        }

        public int Treble
        {
            get { return gainInfoBLE.Treble; }
            set { gainInfoBLE.Treble = ConvertGainBandValueToValidIncrement(value); }
        }

        public bool CutoffFrequencySelectorSupported
        {
            get { return gainInfoBLE.CutoffFrequencySelectorSupported; }
        }

        public CutoffFrequencySelectorType CutoffFrequencySelector
        {
            get { return (CutoffFrequencySelectorType)(gainInfoBLE.CutoffFrequencySelector);  }
            set { gainInfoBLE.CutoffFrequencySelector = (byte)value; }
        }

        public bool CrossoverFrequencySelectorsSupported
        {
            get { return gainInfoBLE.CrossoverFrequencySelectorsSupported;  }
        }

        public CrossoverFrequencySelectorType CrossoverFrequencyLowSelector
        {
            get { return (CrossoverFrequencySelectorType)(gainInfoBLE.CrossoverFrequencyLowSelector); }
            set { gainInfoBLE.CrossoverFrequencyLowSelector = (byte)value; }
        }

        public CrossoverFrequencySelectorType CrossoverFrequencyHighSelector
        {
            get { return (CrossoverFrequencySelectorType)(gainInfoBLE.CrossoverFrequencyHighSelector); }
            set { gainInfoBLE.CrossoverFrequencyHighSelector = (byte)value; }
        }

        public bool GainHandlesSupported
        {
            get { return gainInfoBLE.GainHandlesSupported; }
        }

        /// <summary>
        /// Returns null when handles are unsupported. Otherwise it returns a new list of the
        /// array's elements, so adding or removing list items leaves the stored array alone;
        /// SetGainHandle writes to the array directly.
        /// </summary>
        public List<GainHandle> GainHandles
        {
            get
            {
                if (!GainHandlesSupported)
                    return null;

                List<GainHandle> resultList = new List<GainHandle>();
                for (int i = 0; i < gainInfoBLE.GainHandles.Length; i++)
                {
                    resultList.Add(gainInfoBLE.GainHandles[i]);
                }

                return resultList;
            }
        }

        public int MinValue
        {
            get { return GainBandMinValue; }
        }

        public int MaxValue
        {
            get { return GainBandMaxValue; }
        }

        public int StepSize
        {
            get
            {
                if (IsP4P5)
                {
                    return GainBandValueIncrementP4P5;
                }
                else
                {
                    return GainBandValueIncrementP6;
                }
            }
        }

        public bool IsP4P5 { get { return gainInfoBLE.IsP4P5; } }
        public bool IsP6 { get { return gainInfoBLE.IsP6; } }
        public bool IsDooku { get { return gainInfoBLE.IsDooku; } }
        public bool IsOTC { get { return gainInfoBLE.IsOTC; } }

        /// <summary>
        /// Builds the handle layout with zero gains, 1000/3000 Hz crossovers, no OTC flag and 9
        /// default handles.
        /// </summary>
        public GainInfo()
            : this(0, 0, 0, CrossoverFrequencySelectorType.Freq1000Hz, CrossoverFrequencySelectorType.Freq3000Hz, false, 0x09)
        {
        }

        /// <summary>
        /// The BLE value and the step-1 increment are set before the setters run, because the
        /// setters read GainBandValueIncrement.
        /// </summary>
        public GainInfo(int bass, int treble, CutoffFrequencySelectorType cutoffFrequencySelector)
        {
            gainInfoBLE = GainInfoBLE.Default(false, false, 0);
            GainBandValueIncrement = GainBandValueIncrementP4P5;

            Bass = bass;
            Treble = treble;
            CutoffFrequencySelector = cutoffFrequencySelector;
        }

        public GainInfo(int bass, int middle, int treble, CrossoverFrequencySelectorType crossoverFrequencyLowSelector, CrossoverFrequencySelectorType crossoverFrequencyHighSelector, bool isOTC, byte nbOfGainHandles)
            : this(bass, middle, treble, crossoverFrequencyLowSelector, crossoverFrequencyHighSelector, isOTC, GainHandle.DefaultGainHandles(nbOfGainHandles))
        {
        }

        public GainInfo(int bass, int middle, int treble, CrossoverFrequencySelectorType crossoverFrequencyLowSelector, CrossoverFrequencySelectorType crossoverFrequencyHighSelector, bool isOTC, IEnumerable<GainHandle> gainHandles)
        {
            // A null sequence counts as 0 handles. Like any count other than 9 or 10, it is
            // rejected by the check below.
            var nbOfGainHandles = (byte)(gainHandles != null ? gainHandles.Count() : 0);
            if (nbOfGainHandles != 9 && nbOfGainHandles != 10)
                throw new ArgumentException(string.Format("Number of gain handles must be either {0} or {1}", 9, 10), "gainHandles");

            gainInfoBLE = GainInfoBLE.Default(true, isOTC, nbOfGainHandles);
            GainBandValueIncrement = GainBandValueIncrementP6;

            // These run after the layout and the step of 4 are set, so each band is clamped to ±24
            // and then rescaled for the handle layout.
            Bass = bass;
            Middle = middle;
            Treble = treble;
            CrossoverFrequencyLowSelector = crossoverFrequencyLowSelector;
            CrossoverFrequencyHighSelector = crossoverFrequencyHighSelector;
            // Each handle is rebuilt from its two offsets and written by its position. The stored
            // array therefore gets new GainHandle values, not the caller's instances.
            foreach (var pair in gainHandles.Select((gh, i) => new { index = i, value = new GainHandle(gh.SoftOffset, gh.LoudOffset) }))
            {
                gainInfoBLE.GainHandles[pair.index] = pair.value;
            }
        }

        /// <summary>
        /// OTC is checked first and gets 10 handles with the OTC flag. A Palpatine6 platform, a P6
        /// instrument or an at-least-Dooku instrument gets the handle layout, with 10 handles if at
        /// least Dooku and 9 otherwise. Anything else gets bass/treble with a 1500 Hz cutoff, and
        /// all gains start at 0.
        /// </summary>
        public static GainInfo Default(HearingInstrumentInfo info)
        {
            if (info.IsOTC)
            {
                var gainHandles = GainHandle.DefaultGainHandles(10);
                return new GainInfo(0, 0, 0, CrossoverFrequencySelectorType.Freq1000Hz, CrossoverFrequencySelectorType.Freq3000Hz, true, gainHandles);
            }
            else if (info.ProductInfo.Platform == ProductInformationPlatform.Palpatine6 || info.IsP6 || info.IsAtLeastDooku)
            {
                var gainHandles = GainHandle.DefaultGainHandles(info.IsAtLeastDooku ? (byte)10 : (byte)9);
                return new GainInfo(0, 0, 0, CrossoverFrequencySelectorType.Freq1000Hz, CrossoverFrequencySelectorType.Freq3000Hz, false, gainHandles);
            }

            return new GainInfo(0, 0, CutoffFrequencySelectorType.Freq1500Hz);
        }

        /// <summary>
        /// Rebuilds default BLE state for the current layout and leaves GainBandValueIncrement as
        /// it is. IsOTC is read before the assignment replaces the state, and only the 10-handle
        /// branch keeps it.
        /// </summary>
        public void Reset()
        {
            if (gainInfoBLE.IsP4P5)
                gainInfoBLE = GainInfoBLE.Default(false, false, 0);
            else if (gainInfoBLE.IsP6)
                gainInfoBLE = GainInfoBLE.Default(true, false, 9);
            else
                gainInfoBLE = GainInfoBLE.Default(true, IsOTC, 10);
        }

        /// <summary>
        /// Builds a fresh instance of the same layout from the current property values. For the
        /// handle layout, the constructor rebuilds each handle again.
        /// </summary>
        public GainInfo Clone()
        {
            if (gainInfoBLE.IsP4P5)
            {
                return new GainInfo(Bass, Treble, CutoffFrequencySelector);
            }

            return new GainInfo(Bass, Middle, Treble, CrossoverFrequencyLowSelector, CrossoverFrequencyHighSelector, IsOTC, GainHandles);
        }

        /// <summary>
        /// Clamps to -24..24, so 30 becomes 24. With step 1 the clamped value is returned
        /// unchanged. With step 4 it goes through GainDataUtility's P4P5-to-P6 range conversion and
        /// is then multiplied by 4.
        /// </summary>
        public sbyte ConvertGainBandValueToValidIncrement(int gainBandValue)
        {
            gainBandValue = gainBandValue.Clamp(GainBandMinValue, GainBandMaxValue);
            if (GainBandValueIncrement == GainBandValueIncrementP6)
            {
                gainBandValue = GainDataUtility.ConvertValueFromP4P5RangeToP6DookuRange(gainBandValue) * GainBandValueIncrement;
            }
            
            return (sbyte)gainBandValue;
        }

        /// <summary>
        /// Divides by 4 whatever the layout. For example, raw 8 on the step-1 layout stays 8 after
        /// conversion and gives 2.00 dB.
        /// </summary>
        public float ConvertGainBandValueTodB(int gainBandValue)
        {
            return ConvertGainBandValueToValidIncrement(gainBandValue) / (float)GainBandValueIncrementP6;
        }

        /// <summary>
        /// Multiplies the dB value by 4 (that is, divides by 0.25), rounds to the nearest integer,
        /// then clamps and scales like a setter. On the step-1 layout, 2.1 dB becomes 8.4, which
        /// rounds to 8.
        /// </summary>
        public int ConvertGainIndBToGainBandValue(float gainValueIndB)
        {
            float stepSize = 1 / (float)GainBandValueIncrementP6;
            return ConvertGainBandValueToValidIncrement(Convert.ToInt32(gainValueIndB / stepSize));
        }

        /// <summary>
        /// An out-of-range index is ignored without any error.
        /// </summary>
        public void SetGainHandle(int index, GainHandle gainHandle)
        {
            if (index >= 0 && index < GainHandles.Count)
            {
                gainInfoBLE.GainHandles[index] = gainHandle;
            }
        }

        /// <summary>
        /// Two decimals, and commas are replaced so the decimal separator is always a dot, even
        /// under cultures that use a decimal comma.
        /// </summary>
        private string FormatdB(int gainBandValue)
        {
            return ConvertGainBandValueTodB(gainBandValue).ToString("F2").Replace(',', '.');
        }

        /// <summary>
        /// The step-1 layout prints bass, treble and cutoff. The other layout adds middle, both
        /// crossovers and each handle's offsets, both raw and with two decimals.
        /// </summary>
        public override string ToString()
        {
            if (gainInfoBLE.IsP4P5)
            {
                return string.Format("(Bass={0} ({1} dB), Treble={2} ({3} dB), CutoffFrequencySelector={4})", Bass, FormatdB(Bass), Treble, FormatdB(Treble), CutoffFrequencySelector);
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("(Bass={0} ({1} dB), Middle={2} ({3} dB), Treble={4} ({5} dB), CrossoverFrequencyLowSelector={6}, CrossoverFrequencyHighSelector={7}", Bass, FormatdB(Bass), Middle, FormatdB(Middle), Treble, FormatdB(Treble), CrossoverFrequencyLowSelector, CrossoverFrequencyHighSelector));
            for (int i = 0; i < gainInfoBLE.GainHandles.Length; i++)
            {
                GainHandle gainHandle = gainInfoBLE.GainHandles[i];
                sb.Append(string.Format(", Handle{0}=(Soft:{1}, Loud:{2}) ({3}, {4} dB)", i, gainHandle.SoftOffset, gainHandle.LoudOffset, gainHandle.SoftOffset.ToString("F2").Replace(',', '.'), gainHandle.LoudOffset.ToString("F2").Replace(',', '.')));
            }
            sb.Append(")");

            return sb.ToString();
        }

        public byte[] GainData()
        {
            return GainDataUtility.CreateGainDataFromGainInfo(gainInfoBLE);
        }

        /// <summary>
        /// Null gives false and the same reference gives true. Otherwise the result is whatever the
        /// GainInfoBLE == comparison returns.
        /// </summary>
        public bool Equals(GainInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.gainInfoBLE == other.gainInfoBLE;
        }

        public override bool Equals(object obj)
        {
            GainInfo other = obj as GainInfo;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Casting to object keeps the null checks from calling this operator again. object.Equals
        /// then treats two nulls as equal and a single null as unequal.
        /// </summary>
        public static bool operator ==(GainInfo lhs, GainInfo rhs)
        {
            if ((object)lhs == null || (object)rhs == null)
            {
                return object.Equals(lhs, rhs);
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(GainInfo lhs, GainInfo rhs)
        {
            if ((object)lhs == null || (object)rhs == null)
            {
                return !object.Equals(lhs, rhs);
            }

            return !(lhs.Equals(rhs));
        }

        /// <summary>
        /// Hashes the same wrapped value that Equals compares, which keeps the two consistent.
        /// </summary>
        public override int GetHashCode()
        {
            return gainInfoBLE.GetHashCode();
        }
    }
}

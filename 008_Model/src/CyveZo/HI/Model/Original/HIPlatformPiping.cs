/*
 * Copies values in both directions between device-side properties (the GN types) and the
 * HearingInstrument model. Each subclass of HIPlatformInstrumentPipe<T> turns a device value into
 * model state in ValueChanged and writes model state back to the device in ApplyValue.
 * HIPlatformPiping registers one pipe per device property and maps both device property types and
 * model property names to it. Each pipe also gets an index. While a device change is being pushed
 * into an instrument's model, that pipe's bit in the instrument's BitVector is set, and
 * PipeToPhysicalInstrument skips writing through that pipe until the bit is cleared. Reflected
 * Invoke methods are cached by type or by property name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using CyveZo.App.Model.PlatformBinding.Pipes;

namespace Model
{
    public class HIActiveVentPipe : HIPlatformInstrumentPipe<GNActiveVent>
    {
        public override string[] ModelProperties { get { return new string[] { "ActiveVent" }; } }

        public override Task ApplyValue(GNActiveVent property, HearingInstrument instrument)
        {
            // Convert.ToByte takes the enum's numeric value and throws OverflowException if it
            // lies outside 0..255.
            return property.SetActiveVent(Convert.ToByte(instrument.ActiveVent));
        }

        public override void ValueChanged(GNActiveVent property, HearingInstrument instrument)
        {
            var value = property.GetActiveVent();
            // Raw values that are not defined in ActiveVentState are dropped, so the model keeps
            // its previous vent state.
            if (Enum.IsDefined(typeof(ActiveVentState), (int)value))
                instrument.ActiveVent = (ActiveVentState)Enum.ToObject(typeof(ActiveVentState), value);
        }
    }

    public class HIAttenuationDefaults : HIPlatformInstrumentPipe<GNAttenuationDefaults>
    {
        /// <summary>
        /// With no model property names, PipeToPhysicalInstrument never finds this pipe, so the
        /// completed ApplyValue below exists only to satisfy the base class.
        /// </summary>
        public override string[] ModelProperties { get { return new string[] { }; } }

        public override void ValueChanged(GNAttenuationDefaults property, HearingInstrument instrument)
        {
            // An attenuation of 0 is stored as muted. For example, 0 gives Volume(0, true) and 4
            // gives Volume(4, false).
            instrument.DefaultMicrophoneVolume = new Volume(property.GetDefaultMicrophoneAttenuation(), property.GetDefaultMicrophoneAttenuation() == 0);
            instrument.DefaultDeviceVolume = new Volume(property.GetDefaultStreamerAttenuation(), property.GetDefaultStreamerAttenuation() == 0);
        }

        public override Task ApplyValue(GNAttenuationDefaults property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }
    }

    public class HIAvailableProgramsPipe : HIPlatformInstrumentPipe<GNAvailablePrograms>
    {
        public override string[] ModelProperties { get { return new string[] { }; } }

        public override void ValueChanged(GNAvailablePrograms property, HearingInstrument instrument)
        {
            var m = property.GetAvailablePrograms();
            instrument.ApplyAvailablePrograms(m);
        }

        public override Task ApplyValue(GNAvailablePrograms property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }
    }

    public class HIBatteryPipe : HIPlatformInstrumentPipe<GNBatteryLevel>
    {
        public override string[] ModelProperties { get { return new string[] { }; } }

        public override Task ApplyValue(GNBatteryLevel property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNBatteryLevel property, HearingInstrument instrument)
        {
            instrument.BatteryLevel = property.GetBatteryLevel();
        }
    }

    public class HICurrentActiveProgramPipe : HIPlatformInstrumentPipe<GNCurrentActiveProgram>
    {
        public override string[] ModelProperties { get { return new string[] { "SelectedProgramIndex" }; } }

        /// <summary>
        /// Because this is async void, the caller returns at the await. Any BeginUpdating or
        /// EndUpdating scope and the pipe bit set by PipeToModelInstrument end before
        /// OngoingProgramChange is cleared about 10 ms later.
        /// </summary>
        public async override void ValueChanged(GNCurrentActiveProgram property, HearingInstrument instrument)
        {
            instrument.OngoingProgramChange = true;

            instrument.SelectedProgramIndex = (ProgramIndex)property.GetProgramIndexSelector();
            await Task.Delay(10);
            instrument.OngoingProgramChange = false;
        }

        public async override Task ApplyValue(GNCurrentActiveProgram property, HearingInstrument instrument)
        {
            instrument.OngoingProgramChange = true;
            // The cast keeps only the low 8 bits of the index, so 258 would become 2. The device
            // is written only when this differs from its current program.
            var indexToSet = (byte)(int)instrument.SelectedProgramIndex;

            if (indexToSet != property.GetCurrentActiveProgram())
            {
                await property.SetCurrentActiveProgram(indexToSet);
            }
            await Task.Delay(10);
            instrument.OngoingProgramChange = false;
        }
    }

    public class HIEnableStickyVCPipe : HIPlatformInstrumentPipe<GNEnableStickyVC>
    {
        public override string[] ModelProperties { get { return new string[] { "EnableStickyVolumeControl" }; } }

        public async override Task ApplyValue(GNEnableStickyVC property, HearingInstrument instrument)
        {
            await property.SetStickyVC(instrument.EnableStickyVolumeControl);
        }

        public override void ValueChanged(GNEnableStickyVC property, HearingInstrument instrument)
        {
            instrument.EnableStickyVolumeControl = property.GetStickyVC();
        }
    }

    public class HIGainDataPipe : HIPlatformInstrumentPipe<GNGainData>
    {
        public override string[] ModelProperties { get { return new string[] { "GainInfo" }; } }

        /// <summary>
        /// Both the base and the P6 gain property types map to this one pipe. InvokeApplyValue
        /// still fetches the property through Get&lt;GNGainData&gt;.
        /// </summary>
        public override Type[] InstrumentProperties => new Type[] { typeof(GNGainData), typeof(GNGainDataP6) };

        public override void ValueChanged(GNGainData property, HearingInstrument instrument)
        {
            instrument.SetGainInfo(property.GetGainInfo().ToModel(), false);
        }

        public async override Task ApplyValue(GNGainData property, HearingInstrument instrument)
        {
            var gainInfo = instrument.GainInfo.ToBLE();
            // The write is skipped when the converted model value compares equal to what the
            // device already holds.
            if (property.GetGainInfo() != gainInfo)
                await property.SetGainInfo(gainInfo);
        }
    }

    public class HILastFittedIDPipe : HIPlatformInstrumentPipe<GNLastFittedID>
    {
        public override string[] ModelProperties { get { return new string[] { "LastFittedId" }; } }

        public async override Task ApplyValue(GNLastFittedID property, HearingInstrument instrument)
        {
            // BitConverter uses the machine's byte order, and the byte count follows the declared
            // type of LastFittedId.
            await property.Write(BitConverter.GetBytes(instrument.LastFittedId));
        }

        public override void ValueChanged(GNLastFittedID property, HearingInstrument instrument)
        {
            instrument.LastFittedId = property.GetLastFittedID();
        }
    }

    public class HILedPipe : HIPlatformInstrumentPipe<GNLed>
    {
        public override string[] ModelProperties { get { return new string[] { "Led" }; } }

        public async override Task ApplyValue(GNLed property, HearingInstrument instrument)
        {
            // The cast writes the enum's numeric value, truncated to a byte.
            await property.SetLed((byte)instrument.Led);
        }

        public override void ValueChanged(GNLed property, HearingInstrument instrument)
        {
            var value = property.GetLed();
            // Undefined device values are ignored, so the model keeps its last known LED setting.
            if (Enum.IsDefined(typeof(HearingInstrumentLed), (int)value))
                instrument.Led = (HearingInstrumentLed)Enum.ToObject(typeof(HearingInstrumentLed), value);
        }
    }

    public class HIMelodyPipe : HIPlatformInstrumentPipe<GNMelody>
    {
        public override string[] ModelProperties { get { return new string[] { "Melody" }; } }

        public async override Task ApplyValue(GNMelody property, HearingInstrument instrument)
        {
            await property.SetMelody((byte)instrument.Melody);
        }

        public override void ValueChanged(GNMelody property, HearingInstrument instrument)
        {
            var value = property.GetMelody();
            // Undefined device values are ignored, so the model keeps its last known melody.
            if (Enum.IsDefined(typeof(HearingInstrumentMelody), (int)value))
                instrument.Melody = (HearingInstrumentMelody)Enum.ToObject(typeof(HearingInstrumentMelody), value);
        }
    }

    public class HIMicrophoneAttenuationPipe : HIPlatformInstrumentPipe<GNMicAttenuation>
    {
        public override string[] ModelProperties { get { return new string[] { "MicrophoneVolume" }; } }

        public override void ValueChanged(GNMicAttenuation property, HearingInstrument instrument)
        {
            var atten = property.GetAttenuation();

            byte programIndex = property.GetProgramIndex();
            // The volume is stored for the program index carried by the property, which need not
            // be the selected program.
            instrument.SetMicrophoneVolumeForProgram((ProgramIndex)programIndex, new Volume(atten, atten == 0));
        }

        public async override Task ApplyValue(GNMicAttenuation property, HearingInstrument instrument)
        {
            var desiredVolume = instrument.MicrophoneVolume;
            // A muted volume is written as attenuation 0, matching how ValueChanged reads 0 back
            // as muted. For example, CurrentVolume 5 while muted sends 0.
            int intendedVolume = (desiredVolume.Muted == false) ? desiredVolume.CurrentVolume : 0;
            if (property.GetAttenuation() != intendedVolume)
                await property.SetAttenuation((byte)intendedVolume);
        }
    }

    /// <summary>
    /// Base for every pipe. T is the device property class this pipe reads and writes, and
    /// HIPlatformPiping reaches the internal Invoke methods by reflection.
    /// </summary>
    public abstract class HIPlatformInstrumentPipe<T>
        where T : class, IHIProperty
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIPlatformInstrumentPipe<T>>();


        /// <summary>
        /// This is the bit position in each instrument's BitVector, assigned by
        /// HIPlatformPiping.Register in registration order.
        /// </summary>
        internal int Index { get; set; }

        /// <summary>
        /// These are the device property types that route to this pipe. Subclasses can add more
        /// types, as HIGainDataPipe does.
        /// </summary>
        public virtual Type[] InstrumentProperties => new Type[] { typeof(T) };
        public abstract string[] ModelProperties { get; }

        /// <summary>
        /// The located root property is notified before the model is updated, and both steps run
        /// inside one BeginUpdating/EndUpdating scope. Any exception is logged and swallowed, so a
        /// failing pipe does not stop later notifications.
        /// </summary>
        internal void InvokeValueChanged(IPlatformHolder root, T property, HearingInstrument instrument)
        {
            NotifyPropertyChangedBase.BeginUpdating();
            try
            {
                var data = property.Data;
                // A null payload is swapped for an empty array only so the trace line has
                // something to print.
                if (data == null)
                    data = new byte[0];

                logger.Trace("{0} value changed on {1} {2}", property.Platform.Device.UUID, property.GetType().Name, data);

                var locate = root.LookupProperty(property.GetType());
                if (locate != null)
                    locate.ValueChanged();
                ValueChanged(property, instrument);
            } catch(Exception ex)
            {
                logger.Error(ex, "InvokeValueChanged {0} exception", ex.GetType().Name);

            } finally
            {
                NotifyPropertyChangedBase.EndUpdating();
            }
        }

        /// <summary>
        /// This is async void, so PipeToPhysicalInstrument cannot await the write. It returns at
        /// the first await, and errors from fetching or applying are only logged.
        /// </summary>
        internal async void InvokeApplyValue(IHIPlatform platform, HearingInstrument instrument)
        {
            try
            {
                var property = await platform.Get<T>();
                logger.Trace("{0} apply on {1} {2}", property.Platform.Device.UUID, property.GetType().Name, property.Data);
                await ApplyValue(property, instrument);
            }
            catch(Exception ex)
            {
                logger.Error(ex, "InvokeApplyValue {0}", ex.GetType().Name);
            }
        }

        public abstract void ValueChanged(T property, HearingInstrument instrument);

        /// <summary>
        /// The instrument property was changed
        /// </summary>
        /// <param name="property"></param>
        /// <param name="instrument"></param>
        public abstract Task ApplyValue(T property, HearingInstrument instrument);
    }



    public static class HIPlatformPiping
    {
        /// <summary>
        /// Maps device property type to pipe. Register uses Add, so two pipes claiming the same
        /// type make the static constructor throw.
        /// </summary>
        static Dictionary<Type, object> pipes = new Dictionary<Type, object>();
        /// <summary>
        /// Maps a model property name to the pipe that writes it to the device. Names must be
        /// unique across all pipes.
        /// </summary>
        static Dictionary<string, object> physicalPipes = new Dictionary<string, object>();
        /// <summary>
        /// Caches the reflected InvokeValueChanged per device property type. Types that share a
        /// pipe each get their own entry.
        /// </summary>
        static Dictionary<Type, System.Reflection.MethodInfo> valueChangedMethodMap = new Dictionary<Type, System.Reflection.MethodInfo>();
        /// <summary>
        /// Holds one BitVector per instrument UUID, created on first use. Nothing here removes
        /// entries.
        /// </summary>
        static Dictionary<string, BitVector> updateFlagMap = new Dictionary<string, BitVector>();
        /// <summary>
        /// Caches the reflected InvokeApplyValue per model property name.
        /// </summary>
        static Dictionary<string, System.Reflection.MethodInfo> applyChangedMethodMap = new Dictionary<string, System.Reflection.MethodInfo>();
        static Dictionary<object, int> propertyToIndex = new Dictionary<object, int>();
        static int lastPipeIndex;

        /// <summary>
        /// Registration order fixes each pipe's index. HIAvailableProgramsPipe gets 0 and
        /// HIActiveVentPipe gets 18, leaving lastPipeIndex at 19, which is the BitVector size.
        /// </summary>
        static HIPlatformPiping()
        {
            Register<GNAvailablePrograms>(new HIAvailableProgramsPipe());
            Register<GNBatteryLevel>(new HIBatteryPipe());
            Register<GNCurrentActiveProgram>(new HICurrentActiveProgramPipe());
            Register<GNGainData>(new HIGainDataPipe());
            Register<GNAttenuationDefaults>(new HIAttenuationDefaults());
            Register<GNLed>(new HILedPipe());
            Register<GNEnableStickyVC>(new HIEnableStickyVCPipe());
            Register<GNMelody>(new HIMelodyPipe());
            Register<GNMicAttenuation>(new HIMicrophoneAttenuationPipe());
            Register<GNStdFeatures>(new HIStandardFeaturePipe());
            Register<GNAllStdFeatures>(new HIStandardFeaturesPipe());
            Register<GNHiState>(new HIStatePipe());
            Register<GNStreamAttenuation>(new HIStreamAttenuationPipe());
            Register<GNStreamStatus>(new HIStreamStatusPipe());
            Register<GNStreamType>(new HIStreamTypePipe());
            Register<GNRieDetectData>(new HIReceiverInEarPipe());
            Register<GNSealingProperty>(new HISealingPipe());
            Register<GNFactoryReset>(new HIFactoryResetPipe());
            Register<GNActiveVent>(new HIActiveVentPipe());
        }

        private static void Register<T>(HIPlatformInstrumentPipe<T> pipe)
            where T : class, IHIProperty
        {
            foreach (var i in pipe.InstrumentProperties)
                pipes.Add(i, pipe);
            foreach (var i in pipe.ModelProperties)
                physicalPipes.Add(i, pipe);

            // Post-increment gives the first pipe 0, so the stored Index matches the dictionary
            // value. After the first registration lastPipeIndex is 1 and Index is 1 - 1 = 0.
            propertyToIndex.Add(pipe, lastPipeIndex++);
            pipe.Index = lastPipeIndex - 1;
        }

        /// <summary>
        /// Device-to-model entry point. The pipe's bit stays set only while the reflected call runs
        /// synchronously, then it is cleared.
        /// </summary>
        internal static void PipeToModelInstrument(IPlatformHolder root, IHIProperty property, HearingInstrument instrument)
        {
            object p;

            if (pipes.TryGetValue(property.GetType(), out p))
            {
                var bitVector = GetBitVectorForInstrument(instrument);
                var pipeIndex = propertyToIndex[p];
                bitVector[pipeIndex] = true;

                System.Reflection.MethodInfo method;
                if (!valueChangedMethodMap.TryGetValue(property.GetType(), out method))
                {
                    // GetRuntimeMethods also returns inherited non-public methods, which is how
                    // the internal base-class method is found from the concrete pipe type.
                    foreach (var i in p.GetType().GetRuntimeMethods())
                    {
                        if (i.Name == "InvokeValueChanged")
                        {
                            method = i;
                            valueChangedMethodMap.Add(property.GetType(), method);
                            break;
                        }
                    }
                }

                if (method != null)
                {
                    method?.Invoke(p, new object[] { root, property, instrument });
                }
                else
                {
                    // If no InvokeValueChanged was found, only the root's located property is
                    // notified and the model is left unchanged.
                    var locate = root.LookupProperty(property.GetType());
                    if (locate != null)
                        locate.ValueChanged();
                }

                bitVector[pipeIndex] = false;
            }
            else
            {
                // Property types without a pipe still notify the root's located property.
                var locate = root.LookupProperty(property.GetType());
                if (locate != null)
                    locate.ValueChanged();
            }
        }

        /// <summary>
        /// Model-to-device entry point, keyed by model property name. Names with no pipe are
        /// ignored.
        /// </summary>
        internal static void PipeToPhysicalInstrument(IHIPlatform platform, HearingInstrument instrument, string property)
        {
            object p;
            if (physicalPipes.TryGetValue(property, out p))
            {
                var bv = GetBitVectorForInstrument(instrument);
                var pipeIndex = propertyToIndex[p];
                // If PipeToModelInstrument is still updating the model through this same pipe, the
                // bit is set and nothing is written back to the device.
                if (!bv[pipeIndex])
                {
                    System.Reflection.MethodInfo method;
                    if (!applyChangedMethodMap.TryGetValue(property, out method))
                        foreach (var i in p.GetType().GetRuntimeMethods())
                            if (i.Name == "InvokeApplyValue")
                            {
                                method = i;
                                applyChangedMethodMap.Add(property, method);
                                break;
                            }
                    method?.Invoke(p, new object[] { platform, instrument });
                }
            }
        }

        internal static BitVector GetBitVectorForInstrument(HearingInstrument instrument)
        {
            BitVector bitVector;
            if (!updateFlagMap.TryGetValue(instrument.UUID, out bitVector))
            {
                // The vector is sized by lastPipeIndex, which the static constructor has already
                // set to the full pipe count before this can run.
                bitVector = new BitVector(lastPipeIndex);
                updateFlagMap.Add(instrument.UUID, bitVector);
            }
            return bitVector;
        }
    }

    public class HIReceiverInEarPipe : HIPlatformInstrumentPipe<GNRieDetectData>
    {
        public override string[] ModelProperties { get { return new string[] { }; } }

        public override Task ApplyValue(GNRieDetectData property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNRieDetectData property, HearingInstrument instrument)
        {
            // The raw payload is stored unchanged and may be null.
            instrument.ReceiverInEar = property.Data;
        }
    }
}

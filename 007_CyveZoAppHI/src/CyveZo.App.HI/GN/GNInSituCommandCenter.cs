/*
 * Builds little-endian command frames for a tone generator and writes them to the device, either
 * one command at a time or as a single combined frame.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    public class GNInSituCommandCenter : PlatformProperty
    {
        private static readonly ILogger _logger = LogProvider.LogManager.GetLogger<GNInSituCommandCenter>();
        private const int CmdToneAmplitude = 4;
        private const int CmdToneDuration = 5;
        private const int CmdToneInvoke = 3;
        
        public GNInSituCommandCenter() { }
        
        private Byte[] MakeFeature(int commandsId, int argument, int size = 1)
        {
            // Packs 0x8000 with the command id in the high byte and size in the low byte, then the
            // argument as 16 bits: amplitude 40 gives 01 84 28 00.
            var commandWord = 0x8000 | (commandsId << 8) | size;
            return new byte[] { (byte)(commandWord & 0xFF), (byte)(commandWord >> 8), (byte)(argument & 0xFF), (byte)(argument >> 8) };
        }
        
        private Byte[] MakeStandardFeature(int feautreID)
        {
            return new byte[] { (byte) (feautreID&0xFF),(byte)(feautreID >> 8)};
        }
        
        public async Task SetAmplitude(int dbHL)
        {
            await Write(MakeFeature(CmdToneAmplitude, dbHL));
        }
        
        public async Task SetDuration(int duration)
        {
            await Write(MakeFeature(CmdToneDuration, duration));
        }
        
        public async Task StartTone()
        {
            await Write(MakeFeature(CmdToneInvoke, 1));
        }
        
        public async Task StartTone(int toneAmplitude, int duration, int frequency, int toneMode)
        {
            // Frequency and mode go first as bare 16-bit values, then the duration, amplitude and
            // invoke commands, 16 bytes sent in one write.
            var toMake = MakeStandardFeature(frequency).Concat(MakeStandardFeature(toneMode))
                .Concat(MakeFeature(CmdToneDuration, duration)).Concat(MakeFeature(CmdToneAmplitude, toneAmplitude))
                .Concat(MakeFeature(CmdToneInvoke, 1)).ToArray();
            _logger.Info("Writes to insitu command {0}", BitConverter.ToString(toMake));
            await Write(toMake);
        }
        
        public async Task StopTone()
        {
            // Sends the invoke command with argument 0 instead of the 1 that StartTone sends.
            await Write(MakeFeature(CmdToneInvoke, 0));
        }
    }
}

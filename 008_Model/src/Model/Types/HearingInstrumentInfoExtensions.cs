using System;

namespace Model
{
    /// <summary>
    /// What the app reads of an instrument's identity: its model number is "device type/model/implant model" (a part
    /// left out is the one before it), and its firmware version is read from its firmware revision.
    /// </summary>
    public static class HearingInstrumentInfoExtensions
    {
        public static string GetModel(HearingInstrumentInfo info) => ModelNumberPart(info, 1);

        public static string GetImplantModel(HearingInstrumentInfo info) => ModelNumberPart(info, 2);

        public static string GetFirmwareVersion(HearingInstrumentInfo info) => HearingInstrumentInfo.GetFirmwareVersion(info.FirmwareRevision).ToString();

        private static string ModelNumberPart(HearingInstrumentInfo info, int index)
        {
            var parts = (info.ModelNumber ?? "").Split('/');
            return parts[Math.Min(index, parts.Length - 1)];
        }
    }
}

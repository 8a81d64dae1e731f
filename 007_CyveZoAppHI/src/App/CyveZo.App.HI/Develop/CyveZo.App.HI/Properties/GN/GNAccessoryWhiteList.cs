/*
 * Decodes a four-byte cached value into a bit field of accessory permissions.
 * GetAccessoryWhiteList turns Data into a uint. Each Is...Allowed property tests one mask bit
 * against a fresh call to it, so every check reflects the latest cached bytes. ToString prints all
 * ten checks as 0 or 1 in a five-row grid.
 */
namespace CyveZo.App.HI.GN
{
    using System;
    using CyveZo.App.HI.Platform;

    public class GNAccessoryWhiteList : PlatformProperty
    {
        /// <summary>
        /// Each mask is one bit, from 0x01 (bit 0) up to 0x1000 (bit 12). Bits 0x40, 0x200 and
        /// 0x400 have no mask, so they are never reported.
        /// </summary>
        readonly uint SAS_MASK = 0x01;
        readonly uint SM_MASK = 0x02;
        readonly uint SAS2_MASK = 0x04;
        readonly uint SM2_MASK = 0x08;
        readonly uint SMPRO2_MASK = 0x10;
        readonly uint SMMICRO2_MASK = 0x20;
        readonly uint BTB_MASK = 0x80;
        readonly uint BTB2_MASK = 0x100;
        readonly uint RC_MASK = 0x800;
        readonly uint RC2_MASK = 0x1000;

        public uint GetAccessoryWhiteList()
        {
            // Null or any length other than exactly four bytes reads as 0, which makes every
            // Is...Allowed property false. BitConverter uses the host byte order, so {0x81, 0x00,
            // 0x00, 0x00} on a little-endian host gives 0x81, which sets SAS and BTB.
            if (this.Data != null && this.Data.Length == 4)
            {
                return BitConverter.ToUInt32(this.Data, 0);
            }
            else
            {
                return 0;
            }
        }

        public bool IsSASAllowed => (this.GetAccessoryWhiteList() & this.SAS_MASK) == this.SAS_MASK;

        public bool IsSMAllowed => (this.GetAccessoryWhiteList() & this.SM_MASK) == this.SM_MASK;

        public bool IsSAS2Allowed => (this.GetAccessoryWhiteList() & this.SAS2_MASK) == this.SAS2_MASK;

        public bool IsSM2Allowed => (this.GetAccessoryWhiteList() & this.SM2_MASK) == this.SM2_MASK;

        public bool IsSMPro2Allowed => (this.GetAccessoryWhiteList() & this.SMPRO2_MASK) == this.SMPRO2_MASK;

        public bool IsSMMicro2Allowed => (this.GetAccessoryWhiteList() & this.SMMICRO2_MASK) == this.SMMICRO2_MASK;

        public bool IsBTBAllowed => (this.GetAccessoryWhiteList() & this.BTB_MASK) == this.BTB_MASK;

        public bool IsBTB2Allowed => (this.GetAccessoryWhiteList() & this.BTB2_MASK) == this.BTB2_MASK;

        public bool IsRCAllowed => (this.GetAccessoryWhiteList() & this.RC_MASK) == this.RC_MASK;

        public bool IsRC2Allowed => (this.GetAccessoryWhiteList() & this.RC2_MASK) == this.RC2_MASK;

        public override string ToString()
        {
            return string.Format(
                "SAS   : {0}   SM    : {1}\nSAS2  : {2}   SM2   : {3}\nSMPRO2: {4}   SMMIC2: {5}\nBTB   : {6}   BTB2  : {7}\nRC    : {8}   RC2   : {9}",
                Convert.ToByte(this.IsSASAllowed),
                Convert.ToByte(this.IsSMAllowed),
                Convert.ToByte(this.IsSAS2Allowed),
                Convert.ToByte(this.IsSM2Allowed),
                Convert.ToByte(this.IsSMPro2Allowed),
                Convert.ToByte(this.IsSMMicro2Allowed),
                Convert.ToByte(this.IsBTBAllowed),
                Convert.ToByte(this.IsBTB2Allowed),
                Convert.ToByte(this.IsRCAllowed),
                Convert.ToByte(this.IsRC2Allowed));
        }
    }
}

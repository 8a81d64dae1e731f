/*
 * Wraps an advertisement flags integer in which -1 means no flags, and reports bondability from
 * bit 0x2, so flags 6 give true and 4 give false; connectability is a separate value defaulting to
 * true.
 */
namespace BLE
{
    public class BLEAdvertisementFlags
    {
        public bool IsConnectable { get; set; } = true;

        private int _advertisementFlags = 0;

        public BLEAdvertisementFlags()
        {
        }

        public BLEAdvertisementFlags(int advertisementFlags)
        {
            // A -1 argument leaves the field at its initial 0, just as the Flags setter stores 0
            // for -1.
            if (advertisementFlags == -1)
                return;
            _advertisementFlags = advertisementFlags;
        }
        public int Flags
        {
            get
            {
                return _advertisementFlags;
            }
            set
            {
                _advertisementFlags = value == -1 ? 0 : value;
            }
        }

        public bool IsBondable
        {
            get
            {
                return (_advertisementFlags & 0x2) == 0x2;
            }
        }
    }
}

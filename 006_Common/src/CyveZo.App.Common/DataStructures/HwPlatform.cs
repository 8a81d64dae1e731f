namespace CyveZo.App.Common.DataStructures
{
    /// <summary>
    /// The hardware platform byte of an advertisement: major version in the high nibble, minor in the low one,
    /// written as the platform literals the model uses ("C4.5", "C5.0", "C6.0").
    /// </summary>
    public class HwPlatform
    {
        private readonly byte _value;

        public HwPlatform(byte value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return $"C{_value >> 4}.{_value & 0x0F}";
        }
    }
}

using System;

namespace Model.MobileDevice
{
    // Value reported as the manufacturer when the device is made by Huawei.
    public class MobileDeviceManager : IMobileDeviceCapabilities
    {
        private const string Huawei = "huawei";

        public MobileDeviceManager(string manufacturer)
        {
            if( manufacturer == null )
            {
                return;
            }

            if (manufacturer.ToLower().Equals(Huawei))
            {
                // Default to Direct connections for Huawei.
                RequiredConnectionMethod = ConnectionMethod.Direct;
            }
        }

        public ConnectionMethod RequiredConnectionMethod { get; }
    }
}

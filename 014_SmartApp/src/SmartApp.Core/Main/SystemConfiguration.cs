/*
 * Holds two read-only flags that the constructor sets once: OnDevice from onDevice and OnDroid
 * from onAndroid.
 */
namespace SmartApp.Core
{
    /// <summary/>
    public class SystemConfiguration : ISystemConfiguration
    {
        /// <summary/>
        public SystemConfiguration(bool onDevice, bool onAndroid)
        {
            OnDevice = onDevice;
            OnDroid = onAndroid;
        }

        /// <summary/>
        public bool OnDevice { get; }

        /// <summary/>
        public bool OnDroid { get; }
    }
}

/*
 * Adds nothing to PeripheralSettings, so it keeps the base defaults: a 3-second check and a
 * 40-second timeout.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Peripheral
{
    public class DefaultPeripheralSettings : PeripheralSettings
    {
        #region Construction

        /// <summary>
        ///        Constructs a new instance
        /// </summary>
        public DefaultPeripheralSettings()
        {
        }

        #endregion
    }
}

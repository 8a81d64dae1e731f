/*
 * Gives the shared locale manager the SIM country from Android's telephony service. Persistence is
 * handed to the base.
 */
namespace CyveZo.App.Model.Droid.Managers.DeviceLocaleManager
{
    using Android.App;
    using Android.Telephony;

    using global::Persistence;

    public class DeviceLocaleManager : Model.Managers.DeviceLocaleManager.DeviceLocaleManager
    {
        public DeviceLocaleManager(IPersistenceManager persistenceManager) : base(persistenceManager)
        {
            
        }

        protected override string GetSIMCountry()
        {
            var telMgr = Application.Context.GetSystemService(Application.TelephonyService) as TelephonyManager;

            // Null when the telephony service is unavailable.
            return telMgr?.SimCountryIso;
        }
    }
}

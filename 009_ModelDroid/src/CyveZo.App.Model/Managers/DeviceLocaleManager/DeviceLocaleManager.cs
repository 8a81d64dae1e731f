using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyveZo.App.Model.DataTypes;
using Persistence;

namespace CyveZo.App.Model.Managers.DeviceLocaleManager
{
    /// <summary>
    /// The country the app works for: the one the user chose, else the one the cloud reported, else the SIM card's
    /// (which the platform reads), else the region of the phone's culture. The user's and the cloud's choices are kept
    /// in the user settings. Country codes are ISO 3166 alpha-2, upper case.
    /// </summary>
    public abstract class DeviceLocaleManager : IDeviceLocaleManager
    {
        private const string CountryCodeUserKey = "CountryCodeUser";
        private const string CountryCodeCloudKey = "CountryCodeCloud";

        private readonly IPersistenceManager _persistenceManager;

        protected DeviceLocaleManager(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
        }

        public event EventHandler<CountryCodeChangedEventArgs> CountryCodeChanged;

        public string CountryCode => CountryCodeUser ?? CountryCodeCloud ?? CountryCodePhone ?? Normalized(RegionInfo.CurrentRegion.TwoLetterISORegionName);

        public string CountryCodePhone => Normalized(GetSIMCountry());

        public string CountryCodeUser
        {
            get => Normalized(_persistenceManager.GetUserSettingAsString(CountryCodeUserKey));
            set => Store(CountryCodeUserKey, value);
        }

        public string CountryCodeCloud
        {
            get => Normalized(_persistenceManager.GetUserSettingAsString(CountryCodeCloudKey));
            set => Store(CountryCodeCloudKey, value);
        }

        /// <summary>The countries the phone knows, by English name.</summary>
        public IEnumerable<CountryInfo> GetCountryList()
        {
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => new RegionInfo(c.Name))
                .Where(r => r.TwoLetterISORegionName.Length == 2 && char.IsLetter(r.TwoLetterISORegionName[0]))
                .GroupBy(r => r.TwoLetterISORegionName)
                .Select(g => new CountryInfo { Name = g.First().EnglishName, CountryCode = g.Key })
                .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>The ISO country code of the SIM card's provider, or null/empty without a SIM.</summary>
        protected abstract string GetSIMCountry();

        private void Store(string key, string value)
        {
            var before = CountryCode;
            if (Normalized(value) is string code)
            {
                _persistenceManager.SetUserSetting(key, code);
            }
            else
            {
                _persistenceManager.DeleteUserSetting(key);
            }
            var after = CountryCode;
            if (after != before)
            {
                CountryCodeChanged?.Invoke(this, new CountryCodeChangedEventArgs(after));
            }
        }

        private static string Normalized(string code) => string.IsNullOrWhiteSpace(code) ? null : code.Trim().ToUpperInvariant();
    }
}

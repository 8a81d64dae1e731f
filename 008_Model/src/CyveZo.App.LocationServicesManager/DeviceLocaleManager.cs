/*
 * Country-code contract: a read-only CountryCode and CountryCodePhone, settable user and cloud
 * codes, a change event carrying CountryCodeChangedEventArgs, and the country list.
 */
using System;
using System.Collections.Generic;
using CyveZo.App.Model.DataTypes;

namespace CyveZo.App.Model.Managers
{
    public interface IDeviceLocaleManager
    {
        event EventHandler<CountryCodeChangedEventArgs> CountryCodeChanged;

        string CountryCode { get; }
        string CountryCodePhone { get; }
        string CountryCodeUser { get; set; }
        string CountryCodeCloud { get; set; }

        IEnumerable<CountryInfo> GetCountryList();
    }
}

/*
 * Event data carrying a country code. It is stored exactly as passed, including null.
 */
using System;

namespace CyveZo.App.Model.Managers
{
    public class CountryCodeChangedEventArgs : EventArgs
    {
        public string CountryCode { get; }

        public CountryCodeChangedEventArgs(string countryCode)
        {
            CountryCode = countryCode;
        }
    }
}

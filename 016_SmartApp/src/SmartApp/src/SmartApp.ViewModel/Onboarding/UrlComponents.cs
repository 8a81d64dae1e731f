/*
 * Builds query items for a login URL from an optional activation code. GetQueryItems returns an
 * empty list when the code is null or empty and otherwise a single activation_code pair, so
 * callers can append the result unconditionally.
 */
using System.Collections.Generic;
using SmartApp.Core.Interfaces;
using MvvmCross;

namespace SmartApp.ViewModel.Onboarding
{
    public class UrlComponents
    {
        private readonly string activationCode;
        private readonly IFeatureConfiguration featureConfiguration;

        public UrlComponents(string activationCode)
        {
            this.activationCode = activationCode;
            featureConfiguration = Mvx.IoCProvider.Resolve<IFeatureConfiguration>();
        }

        /// <summary>
        /// Example: "1234" gives [("activation_code", "1234")], and "" gives an empty list.
        /// </summary>
        public List<(string key, string value)> GetQueryItems()
        {
            var queryItems = new List<(string key, string value)>();

            if (!string.IsNullOrEmpty(activationCode))
            {
                queryItems.Add(GetLoginActivation(activationCode));
            }

            return queryItems;
        }

        private static (string key, string value) GetLoginHintUrlQueryItem(string activationCode)
        {
            string value;
            if (string.IsNullOrEmpty(activationCode))
            {
                value = "_";
            }
            else
            {
                value = $"verCode=\\{activationCode}";
            }

            value += "@Oblalin.c";

            return ("login_hint", value);
        }

        /// <summary>
        /// Returns an empty value for a null or empty code; otherwise interpolation yields the same
        /// text, so the key always pairs with a non-null string.
        /// </summary>
        private static (string key, string value) GetLoginActivation(string activationCode)
        {
            string activationCodeValue;

            if (string.IsNullOrEmpty(activationCode))
            {
                activationCodeValue = "";
            }
            else
            {
                activationCodeValue = $"{activationCode}";
            }

            return ("activation_code", activationCodeValue);
        }
    }
}

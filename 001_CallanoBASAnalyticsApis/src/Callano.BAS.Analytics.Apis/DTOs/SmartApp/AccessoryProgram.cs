/*
 * Carries the name of one accessory program as a plain string with no validation rules; the
 * private constructor leaves it null.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Callano.Bas.Analytics.Apis.DTOs.SmartApp
{
    [Serializable]
    public class AccessoryProgram
    {
        [ExcludeFromCodeCoverage]
        private AccessoryProgram()
        {
        }

        public AccessoryProgram(string accessory)
        {
            Accessory = accessory;
        }

        public string Accessory { get; }
    }
}

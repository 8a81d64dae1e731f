/*
 * Holds free-form string key/value details about a sound processor and exposes them as an
 * IReadOnlyDictionary made by the AsReadOnly extension; the private constructor leaves Parameters
 * null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Callano.Bas.Analytics.Apis.Common.Extensions;

namespace Callano.Bas.Analytics.Apis.DTOs.SmartApp
{
    [Serializable]
    public class SoundProcessorInformation
    {
        [ExcludeFromCodeCoverage]
        private SoundProcessorInformation()
        {
        }

        public SoundProcessorInformation(Dictionary<string, string> parameters)
        {
            Parameters = parameters.AsReadOnly();
        }

        public IReadOnlyDictionary<string, string> Parameters { get; }
    }
}

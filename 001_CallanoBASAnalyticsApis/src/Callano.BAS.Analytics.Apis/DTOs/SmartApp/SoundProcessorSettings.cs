/*
 * Holds a sound processor's settings as string key/value pairs, exposed as an IReadOnlyDictionary
 * made by the AsReadOnly extension; the private constructor leaves Parameters null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Callano.Bas.Analytics.Apis.Common.Extensions;

namespace Callano.Bas.Analytics.Apis.DTOs.SmartApp
{
    [Serializable]
    public class SoundProcessorSettings
    {
        [ExcludeFromCodeCoverage]
        private SoundProcessorSettings()
        {
        }

        public SoundProcessorSettings(Dictionary<string,string> parameters)
        {
            Parameters = parameters.AsReadOnly();
        }

        public IReadOnlyDictionary<string, string> Parameters { get; }
    }
}

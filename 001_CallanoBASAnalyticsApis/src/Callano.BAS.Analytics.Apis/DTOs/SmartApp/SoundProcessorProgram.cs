/*
 * Names one sound processor program and its string parameters. Unlike the settings and information
 * types, the dictionary is stored as it is rather than wrapped, so the caller's later changes show
 * through Parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Callano.Bas.Analytics.Apis.DTOs.SmartApp
{
    [Serializable]
    public class SoundProcessorProgram
    {
        [ExcludeFromCodeCoverage]
        private SoundProcessorProgram()
        {
        }

        public SoundProcessorProgram(string name, Dictionary<string,string> parameters)
        {
            Name = name;
            Parameters = parameters;
        }

        public string Name { get; }

        public IReadOnlyDictionary<string, string> Parameters { get; }
    }
}

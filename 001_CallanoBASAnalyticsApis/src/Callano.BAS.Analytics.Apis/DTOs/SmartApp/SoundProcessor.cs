/*
 * Groups a sound processor's programs, settings and information. The constructor wraps the program
 * list in a read-only view, so consumers cannot change it through Programs, but changes the caller
 * makes to the list still show. A null list throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Callano.Bas.Analytics.Apis.DTOs.SmartApp
{
    [Serializable]
    public class SoundProcessor
    {
        [ExcludeFromCodeCoverage]
        private SoundProcessor()
        {
        }

        public SoundProcessor(List<SoundProcessorProgram> programs, SoundProcessorSettings settings, SoundProcessorInformation information)
        {
            Programs = programs.AsReadOnly();
            Settings = settings;
            Information = information;
        }

        public IEnumerable<SoundProcessorProgram> Programs { get; }

        public SoundProcessorSettings Settings { get; }

        public SoundProcessorInformation Information { get; }
    }
}

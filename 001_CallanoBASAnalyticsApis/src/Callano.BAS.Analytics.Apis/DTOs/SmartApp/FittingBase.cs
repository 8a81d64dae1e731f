/*
 * Shared base for fitting records, holding the Type string that each subclass passes to the
 * protected constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Callano.Bas.Analytics.Apis.DTOs.SmartApp
{
    [Serializable]
    public abstract class FittingBase
    {
        [ExcludeFromCodeCoverage]
        private FittingBase()
        {
        }

        protected FittingBase(string type)
        {
            Type = type;
        }

        public string Type { get; }
    }
}

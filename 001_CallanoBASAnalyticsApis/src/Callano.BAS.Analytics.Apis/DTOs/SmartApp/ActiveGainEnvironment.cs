/*
 * Pairs a gain environment name with an integer value, with no validation rules; the private
 * constructor leaves Name null and Value zero.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Callano.Bas.Analytics.Apis.DTOs.SmartApp
{
    [Serializable]
    public class ActiveGainEnvironment
    {
        [ExcludeFromCodeCoverage]
        private ActiveGainEnvironment()
        {
        }

        public ActiveGainEnvironment(string name, int value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public int Value { get; }
    }
}

/*
 * Pairs a fitting type, stored as an enum member's name, with a single string value.
 */
using System;

namespace Callano.Bas.Analytics.Apis.DTOs.SmartApp
{
    [Serializable]
    public class HearingMentor : FittingBase
    {
        public HearingMentor(Enum type, string value)
            : base(type.ToString())
        {
            Value = value;
        }

        public string Value { get; }
    }
}

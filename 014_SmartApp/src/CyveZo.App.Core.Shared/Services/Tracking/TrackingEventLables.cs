/*
 * Holds tracking label strings as constants with no state or behaviour. The values are plain text
 * and often differ from the member names in casing or wording.
 */
using System;

namespace SmartApp.Core.Services.Tracking
{
    public class TrackingEventLables
    {
        public const string On = "On";

        public const string Off = "Off";

        /// <summary>
        /// OK maps to "Ok" and NOK to "Not Ok", so compare against the values, not the names.
        /// </summary>
        public const string OK = "Ok";

        public const string NOK = "Not Ok";

        /// <summary>
        /// Each ProgramType value spells out "Program Type" plus the kind; for example,
        /// ProgramTypePlusStreaming is "Program Type Plus Streaming".
        /// </summary>
        public const string ProgramTypeStreaming = "Program Type Streaming";

        public const string ProgramTypePlus = "Program Type Plus";

        public const string ProgramTypePlusStreaming = "Program Type Plus Streaming";

        public const string ProgramTypeOriginal = "Program Type Original";

        public const string Mute = "Mute";

        public const string Unmute = "Unmute";

        public const string Found = "Found";

        public const string NotFound = "Not Found";

        public const string Set = "Set";

        public const string Valid = "Valid";

        public const string Invalid = "Invalid";

        public const string Cancel = "Cancel";

        public const string Temporary = "Temporary";

        public const string Recipient = "Recipient";

        public const string Carer = "Carer";

        public const string Open = "Open";

        public const string Multiple = "Multiple";

        public const string Right = "Right";

        public const string Left = "Left";

        public const string SynchronizationPerformed = "Synchronization Performed";

        /// <summary>
        /// The name says NoProgramChanged, but the value reads "Synchronization Performed With No
        /// Program Changed".
        /// </summary>
        public const string SynchronizationNoProgramChangedPerformed = "Synchronization Performed With No Program Changed";
    }

}

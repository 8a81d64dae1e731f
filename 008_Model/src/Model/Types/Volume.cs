namespace Model
{
    /// <summary>
    /// A volume (attenuation) and whether it is muted.
    /// </summary>
    public struct Volume
    {
        private const byte UndefinedVolume = byte.MaxValue;
        // The attenuation an instrument's and its programs' volumes start at (Program's last known unmuted attenuation).
        private const byte DefaultVolume = 170;
        /// <summary>
        /// This is false in default(Volume), so a zero-initialised Volume reads as a defined
        /// attenuation of 0, not as Undefined.
        /// </summary>
        private bool undefined;

        public Volume(byte currentVolume, bool muted)
        {
            CurrentVolume = currentVolume;
            Muted = muted;
            undefined = false;
        }

        public byte CurrentVolume { get; set; }

        public bool Muted { get; set; }

        public static Volume Default() => new Volume(DefaultVolume, false);

        public static Volume Undefined() => new Volume(UndefinedVolume, false) { undefined = true };

        public bool IsUndefined() => undefined;

        /// <summary>
        /// The flag is compared too, so new Volume(255, false) is not equal to Undefined() even
        /// though the attenuation is the same.
        /// </summary>
        public static bool operator ==(Volume a, Volume b) => a.CurrentVolume == b.CurrentVolume && a.Muted == b.Muted && a.undefined == b.undefined;

        public static bool operator !=(Volume a, Volume b) => !(a == b);

        public override bool Equals(object obj) => obj is Volume other && this == other;

        public override int GetHashCode() => (CurrentVolume, Muted, undefined).GetHashCode();

        public override string ToString() => undefined ? "Undefined" : $"{CurrentVolume}{(Muted ? " (muted)" : "")}";
    }
}

using System;

namespace Model
{
    /// <summary>
    /// Where an instrument was last seen.
    /// </summary>
    public struct Place
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime Time { get; set; }

        public static Place Default() => new Place();
    }
}

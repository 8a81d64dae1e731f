using System;

namespace Callano.Bas.Analytics.Apis.Core.DTOs
{
    /// <summary>
    /// Location of the user's device.
    /// </summary>
    [Serializable]
    public class Geolocation
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}

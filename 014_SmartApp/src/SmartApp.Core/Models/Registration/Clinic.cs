namespace SmartApp.Core.Models.Registration
{
    /// <summary>
    /// The clinic a recipient registers with.
    /// </summary>
    public class Clinic
    {
        public string ClinicId { get; set; }

        public string ClinicName { get; set; }
    }
}

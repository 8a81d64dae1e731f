namespace SmartApp.Core.Models.Registration
{
    /// <summary>
    /// The clinic's instruction for a registration.
    /// </summary>
    public class CaseInstruction
    {
    }
}

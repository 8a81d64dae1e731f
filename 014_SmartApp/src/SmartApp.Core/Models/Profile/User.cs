namespace SmartApp.Core.Models.Profile
{
    /// <summary>
    /// The user's profile, stored as JSON in the settings ("Profile").
    /// </summary>
    public class User
    {
    }
}

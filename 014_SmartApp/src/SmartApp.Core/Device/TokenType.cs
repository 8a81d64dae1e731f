using System.ComponentModel;

namespace SmartApp.Core
{
    /// <summary>
    /// List of token types
    /// </summary>
    public enum TokenType
    {
        [Description("Bearer")]
        AccessToken,
        [Description("Refresh")]
        RefreshToken
    }
}

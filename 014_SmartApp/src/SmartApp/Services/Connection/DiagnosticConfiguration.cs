namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// @data_structure
    /// Specifies which sound processors are fitted ex. left only.
    /// </summary>
    public enum DiagnosticConfiguration
    {
        Unknown,
        Right,
        Left,
        Bilateral
    }
}

namespace SmartApp.Core
{
    /// <summary>
    /// All the knowledge about what should be in a path
    /// Has no knowledge about which MvxPresentationHint to use, that is controlled by the ShellPresenter.
    /// </summary>
    public class ShellUri
    {
        public string BaseUrl { get; }
        public string Path { get; }
        public string Payload { get; }

        /// <param name="uriPath">Making ShellUris usable in MvvmCross navigation bindings eg. Command="{Binding AnalyticsCommand}"</param>
        /// <param name="payload">Making ShellUris json payloads complex, so we can distinguish between 2 identical setting dialogs</param>
        public ShellUri(string uriPath, string payload)
        {
            BaseUrl = uriPath;
            Payload = payload;
            Path = $"{uriPath}?payload={payload}";
        }
    }
}

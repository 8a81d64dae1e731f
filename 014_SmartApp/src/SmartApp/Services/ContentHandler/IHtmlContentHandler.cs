using SmartApp.Core.Services.Connection;

namespace SmartApp.Core.Services.ContentHandler
{
    /// <summary>
    /// Html content handler interface.
    /// </summary>
    public interface IHtmlContentHandler
    {
        /// <summary>
        /// Gets the base URL for a given content type.
        /// </summary>
        /// <param name="type">The HTML content type.</param>
        /// <returns>The URL to content base.</returns>
        string BaseUrlFor(HtmlContentType type);

        /// <summary>
        /// Gets the html content for a given content type.
        /// Optionally adapt the content per specific device type, default value is ContentSetting.Default.
        /// </summary>
        /// <param name="type">The HTML content type.</param>
        /// <param name="deviceType">The device type.</param>
        /// <returns>The HTML content (file content/html string) as string.</returns>
        string HtmlContentFor(HtmlContentType type, ContentSetting deviceType = ContentSetting.Default);
    }
}

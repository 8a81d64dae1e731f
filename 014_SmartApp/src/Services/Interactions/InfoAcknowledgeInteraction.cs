/*
 * Plain data holder for a title, body text and acknowledge-button label.
 */
namespace SmartApp.Core.Services.Interactions
{
    public class InfoAcknowledgeInteraction
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string AcknowledgeButtonText { get; set; }
    }
}

/*
 * Relative paths of the rendezvous service; the session path serves both status reads and
 * connection-event updates.
 */
namespace CyveZo.XPlatform.CloudAgentMobile.Rendezvous
{
    class RDVEndPoints
    {
        internal const string TeleAudiologySessionError = "rdv/api/session/error";
        internal const string LiveAssistanceStatus = "rdv/api/hi/la/status";
        internal const string TeleAudiologySession = "rdv/api/session";
    }
}

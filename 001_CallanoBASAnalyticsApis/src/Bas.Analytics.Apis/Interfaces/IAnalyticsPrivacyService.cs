/*
 * Contract for committing privacy settings asynchronously; Commit returns a bool, and the service
 * exposes an ErrorMessage string.
 */
using System.Threading.Tasks;
using Callano.Bas.Analytics.Apis.DTOs;

namespace Callano.Bas.Analytics.Apis.Interfaces
{
    public interface IAnalyticsPrivacyService
    {
        Task<bool> Commit(PrivacySettings privacySettings);
        string ErrorMessage { get; }
    }
}

/*
 * Read-only feature switches and build identifiers. It says whether equalizers, trusted
 * connections, maps, analytics, clinic association, the OTC section and granular data logs apply.
 * It also checks support for a SoundProcessorModel and gives the region version, article number
 * and UDI number.
 */
using SmartApp.Core.Services.Connection;

namespace SmartApp.Core.Interfaces
{
    public interface IFeatureConfiguration
    {
        bool RequiresDualEqualizers { get; }
        bool SupportsTrustedConnection { get; }
        bool MapsIsEnabled { get; }
        bool GoogleAnalyticsIsEnabled { get; }
        bool ClinicAssociationIsEnabled { get; }
        bool IsSoundProcessorModelSupported(SoundProcessorModel soundProcessorModel);

        string GetCurrentRegionVersion();
        string ApplicationArticleNumber { get; }
        string ApplicationUdiNumber { get; }
        bool ShouldShowOtcSection { get; }
        bool IsGranularDataLogSupported { get; }
    }
}

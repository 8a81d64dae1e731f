/*
 * Internal reasons why stored sound processor data and the device disagree or need refreshing.
 */
namespace SmartApp.Core.Services.Connection
{
    internal enum SynchronizationIssue
    {
        MismatchLastFittingId,
        MismatchSerialNumber,
        MismatchProgramsNumber,
        MismatchProgramType,
        RepositoryEmpty,
        ProgramFeatureUpdated,
        MismatchSoundProcessorSide
    }
}

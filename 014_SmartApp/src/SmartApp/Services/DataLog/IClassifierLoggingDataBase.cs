/*
 * One classifier's logged usage: parallel per-program arrays of usage, percentage and type, plus
 * its name, number and totals.
 */
namespace SmartApp.Core.Services.DataLog
{
    public interface IClassifierLoggingDataBase
    {
        double[] ProgramUsages { get; }

        int[] ProgramPercentageUsages { get; }

        string[] ProgramTypes { get; }
        string ClassifierName { get; }
        int ClassifierNumber { get; }
        double TotalUsageTime { get; }
        int UsageTimePercentage { get; set; }

    }
}

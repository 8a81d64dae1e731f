/*
 * Identifies where a logged message came from; values sit in blocks starting at 1, 100, 200 and
 * 300.
 */
namespace Common.ErrorHandling
{
    public enum LogSource
    {
        UnhandledException = 1,

        CloudManager = 100,
        RSR,
        ADL,
        MyUsage,
        RFT,
        ConnectionManager,
        HearingModel,
        ProtectedSystemProcess,

        Favorite = 200,

        /// <summary>
        /// LogManager itself uses this when presenting a message fails.
        /// </summary>
        LogManager = 300,
    }
}

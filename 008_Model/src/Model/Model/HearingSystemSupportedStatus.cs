/*
 * Lists support statuses for a hearing system, with Undecided as the default zero value.
 */
namespace Model
{
    public enum HearingSystemSupportedStatus
    {
        Undecided,
        Supported,
        OnlySupportedByOtherApp,
        NotSupported
    }
}

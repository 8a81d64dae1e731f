/*
 * Lists streaming balance states, valued 0 to 3 in declared order.
 */
namespace CyveZo.App.HI.GN
{
    public enum StreamingBalanceStatus
    {
        StreamNotAvailable = 0x000000,
        StreamSearching,
        StreamNotConnected,
        StreamConnected,
    }
}

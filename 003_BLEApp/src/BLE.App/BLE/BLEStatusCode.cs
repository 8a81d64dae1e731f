/*
 * Operation result codes; Success and OK are aliases of SUCCESS (0).
 */
namespace BLE
{
    public enum BLEStatusCode
    {
        SUCCESS = 0,
        FAILED = 1,
        DISCARDED = 2,
        Success = SUCCESS,
        OK = SUCCESS
    }
}

/*
 * Internal enum where W = 1 and N = 2 match Wireless and NonWireless.
 */
namespace Model
{
    enum WirelessConfigurationToken
    {
        None,
        W,
        N
    }
}

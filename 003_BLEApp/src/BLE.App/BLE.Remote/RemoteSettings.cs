/*
 * Mutable timeouts for remote operations; DISCOVER_TIMEOUT goes to WaitOne, so it is in
 * milliseconds (150000 = 150 s).
 */
namespace BLE.Remote
{
    public static class RemoteSettings
    {
        public static int READ_TIMEOUT = 150000;
        public static int WRITE_TIMEOUT = 150000;
        public static int DISCOVER_TIMEOUT = 150000;
        public static int DISCONNECT_TIMEOUT = 150000;
        public static int CREATE_BOND_TIMEOUT = 150000;
    }
}

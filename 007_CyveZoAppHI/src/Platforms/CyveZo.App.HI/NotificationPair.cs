/*
 * Carries a named notification with its handle and raw value bytes.
 */
namespace CyveZo.App.HI
{
    class NotificationPair
    {
        public string Name { get; set; }
        public int Handle { get; set; }
        public byte[] Value { get; set;}
    }
}

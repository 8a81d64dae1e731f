/*
 * Returns the base network ID as the other ID. IsCallano is true only when a value is set and is
 * exactly 20 bytes long.
 */
namespace CyveZo.App.HI.GN
{
    public class GNOtherID : NetworkIDProperty
    {
        public GNOtherID() { }

        public string GetOtherID()
        {
            return GetNetworkID();
        }

        public bool IsCallano
        {
            get 
            {
                return IsSet && Data.Length == 20;
            }
        }
    }
}

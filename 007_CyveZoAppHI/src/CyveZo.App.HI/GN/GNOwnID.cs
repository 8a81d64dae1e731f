/*
 * Returns the base network ID as the own ID. IsCallano is true only when a value is set and is
 * exactly 20 bytes long.
 */
namespace CyveZo.App.HI.GN
{
    public class GNOwnID : NetworkIDProperty
    {
        public GNOwnID() { }

        public string GetOwnID()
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

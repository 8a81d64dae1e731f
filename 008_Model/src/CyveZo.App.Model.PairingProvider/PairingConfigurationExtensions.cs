/*
 * Maps a PairingConfiguration to how many instruments it covers: 0 for None, 2 for Both, and 1 for
 * any other value.
 */
namespace CyveZo.App.Model.PairingProvider
{
    public static class PairingConfigurationExtension
    {
        public static int DeviceCount(this PairingConfiguration e)
        {
            return e switch
            {
                PairingConfiguration.None => 0,
                PairingConfiguration.Both => 2,
                _ => 1,
            };
        }
    }
}

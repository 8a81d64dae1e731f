/*
 * Maps an integer platform version to a GATT description platform and to an HI interface type.
 * Versions 2, 3 and 4 select the Dooku1, Dooku2 and Dooku3 members of each enum. Any other value,
 * including 0 or a negative one, falls to Palpatine6. The OTC mapping ignores the version and
 * always yields Mystique1.
 */
using CyveZo.App.HI.GATT;

namespace CyveZo.App.HI.GN
{
    public class GnVersionConverter
    {
        
        private readonly int _version;

        /// <summary>
        /// The version is stored without checks; an unknown value only takes effect through the
        /// default branches.
        /// </summary>
        public GnVersionConverter(int version)
        {
            _version = version;
        }

        private const int Dooku1Version = 0x2;
        private const int Dooku2Version = 0x3;
        private const int Dooku3Version = 0x4;

        public GATTDescriptionPlatform ToGattDescriptionGNPlatform()
        {
            switch (_version)
            {
                case Dooku1Version:
                    return GATTDescriptionPlatform.Dooku1;
                case Dooku2Version:
                    return GATTDescriptionPlatform.Dooku2;
                case Dooku3Version:
                    return GATTDescriptionPlatform.Dooku3;
                default:
                    return GATTDescriptionPlatform.Palpatine6;
            }
        }

        public GATTDescriptionPlatform ToGattDescriptionOTCPlatform()
        {
            return GATTDescriptionPlatform.Mystique1;
        }

        public HIInterfaceType ToHiInterfaceType()
        {
            switch (_version)
            {
                case Dooku1Version:
                    return HIInterfaceType.Dooku1;
                case Dooku2Version:
                    return HIInterfaceType.Dooku2;
                case Dooku3Version:
                    return HIInterfaceType.Dooku3;
                default:
                    return HIInterfaceType.Palpatine6;
            }
        }
    }
}

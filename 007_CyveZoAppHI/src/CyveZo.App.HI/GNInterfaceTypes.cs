namespace CyveZo.App.HI
{
    public static class GNInterfaceTypes
    {
        /// <summary>
        /// First interface type with the Dooku program layout (9 programs, P1..SC).
        /// </summary>
        public const HIInterfaceType GN_INTERFACETYPE_MONTAGUE = HIInterfaceType.Dooku1;
    }
}

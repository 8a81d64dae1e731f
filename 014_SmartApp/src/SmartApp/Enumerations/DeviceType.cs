/*
 * Device kinds. Their Description attributes carry the texts "", "Demo" and "Baha6".
 */
using System.ComponentModel;

namespace SmartApp.Core.Enumerations
{
    public enum DeviceType
    {
        [Description("")]
        Unknown,
        [Description("Demo")]
        Demo,
        [Description("Baha6")]
        Baha6
    }
}

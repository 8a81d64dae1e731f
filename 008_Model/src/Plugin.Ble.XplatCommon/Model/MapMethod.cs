/*
 * Delegate returning bool for an IPlatformHolder and an IHIProperty.
 */
using CyveZo.App.HI;

namespace Model
{
    public delegate bool MapMethod(IPlatformHolder holder, IHIProperty property);
}

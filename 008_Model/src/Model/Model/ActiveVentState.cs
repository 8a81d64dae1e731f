/*
 * Names two vent states, VentClosed (0) and VentOpen (1), used by ActiveVent properties.
 */
namespace Model
{
    public enum ActiveVentState
    {
        VentClosed,
        VentOpen
    }
}

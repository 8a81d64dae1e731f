/*
 * Names None, Left, Right or Both, numbered 0 to 3 in that order.
 */
namespace Model
{
    public enum ChargingConfiguration
    {
        None,
        Left,
        Right,
        Both
    }
}

/*
 * Names a side, Left or Right, with None as the default zero value.
 */
namespace Model
{
    public enum BimodalSide
    {
        None,
        Left,
        Right
    }
}

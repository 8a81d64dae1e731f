/*
 * Immutable pair of two values of the same type, set once by the constructor.
 */
namespace Model
{
    public class DataPair<TData>
    {
        public readonly TData Left;
        public readonly TData Right;

        public DataPair(TData left, TData right)
        {
            Left = left;
            Right = right;
        }
    }
}

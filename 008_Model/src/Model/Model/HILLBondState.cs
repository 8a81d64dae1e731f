/*
 * Lists bond states; Paired is an alias with the same value as Bonded.
 */
namespace Model
{
    public enum HILLBondState
    {
       Bonded,
       Unbonded,
       Paired = Bonded
    }
}

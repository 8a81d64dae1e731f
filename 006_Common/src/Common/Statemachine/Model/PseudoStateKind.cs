/*
 * Kinds of pseudostate, numbered from zero in declared order, with Initial being 0.
 */
namespace Common.Statemachine.Model
{
    public enum PseudoStateKind
    {
        Initial,
        DeepHistory,
        ShallowHistory,
        Junction,
        Choice,
        Terminate
    }
}

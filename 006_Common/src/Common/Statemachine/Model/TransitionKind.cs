namespace Common.Statemachine.Model
{
    /// <summary>
    /// Transition kinds, numbered 0 to 2 in declared order: Internal, Local, External.
    /// </summary>
    public enum TransitionKind
    {
        Internal,
        Local,
        External
    }
}

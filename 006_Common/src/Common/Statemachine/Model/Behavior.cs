/*
 * Internal callback that takes a message, a state machine instance and a history flag.
 */
namespace Common.Statemachine.Model
{
    internal delegate void Behavior<TInstance>(object message, TInstance instance, bool history) where TInstance : IInstance<TInstance>;
}

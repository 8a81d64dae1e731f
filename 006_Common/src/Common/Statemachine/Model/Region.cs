namespace Common.Statemachine.Model
{
    /// <summary>
    /// Has no members; TInstance must be an instance type over itself.
    /// </summary>
    public class Region<TInstance> where TInstance : IInstance<TInstance>
    {
    }
}

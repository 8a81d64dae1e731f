/*
 * Declares a parameterless delegate whose invocation returns a Task yielding T.
 */
using System.Threading.Tasks;

namespace CyveZo.App.HI.SafePlatform
{
    public delegate Task<T> SafeAction<T>();
}

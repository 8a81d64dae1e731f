/*
 * Async callback taking a platform and a token and yielding a string.
 */
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.HI;

namespace Model
{
    public delegate Task<string> PasscodeRequired(IHIPlatform platform, CancellationToken cancellationToken);
}

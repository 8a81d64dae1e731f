/*
 * Declares an awaitable callback taking two byte arrays, an optional progress observer and an
 * optional nullable cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Model
{
    public delegate Task ApplyRemoteFineTuningPackageAsync(byte[] rftInitialAuthenticationPackage, byte[] encryptedFittingBlock, System.IProgress<double> progressObserver = null, CancellationToken? token = null);
}

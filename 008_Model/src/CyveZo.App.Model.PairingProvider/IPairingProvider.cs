/*
 * Flags enum of paired sides plus a provider that reports its configuration, raises
 * OnPairingChanged and bonds a scanned pair asynchronously.
 */
using CyveZo.App.Model.Managers.Scanning;
using System;
using System.Threading.Tasks;

namespace CyveZo.App.Model.PairingProvider
{
    [Flags]
    public enum PairingConfiguration
    {
        None = 0,
        Left = 1,
        Right = 2,
        /// <summary>
        /// Left | Right gives 3, so Both.HasFlag(Left) and Both.HasFlag(Right) are true.
        /// </summary>
        Both = Left + Right,
        /// <summary>
        /// NotPaired equals None (0) and BilateralInSameApp equals Both (3), so ToString on such a
        /// value may print either name.
        /// </summary>
        NotPaired = None,
        BilateralInSameApp = Both,
    }

    public interface IPairingProvider
    {
        event EventHandler OnPairingChanged;

        PairingConfiguration Configuration { get; }

        Task CreateBondAsync(BleScanPair scanPair);
    }
}

/*
 * Runs an async operation under a Polly wait-and-retry policy that retries only on
 * BLEDeviceDisconnectedException or HIWaitsForRebootException. The constructor stores the
 * cancellation token and shared secret and builds that exception filter. Run adds the retry count
 * and delay, then calls retryFunc with the stored secret and token on every attempt. Before
 * retrying after a reboot-wait exception, it first awaits onRetry.
 */
using System;
using BLE;
using Polly;
using System.Threading.Tasks;
using System.Threading;
using Common.Logging;

namespace CyveZo.App.HI.RetryPolicies
{
	public class WaitForBootRetryPolicy
	{
		/// <summary>
		/// Three retries means retryFunc runs at most four times, and the fourth failure propagates
		/// to the caller.
		/// </summary>
		const int _retryAttempts = 3;
		private static readonly ILogger logger = LogProvider.LogManager.GetLogger<WaitForBootRetryPolicy>();

		private readonly CancellationToken _cancellationToken;
		private readonly TimeSpan _delayBetweenRetries = TimeSpan.FromSeconds(2);
		private readonly byte[] _sharedSecret;
		private readonly PolicyBuilder _policyBuilder;

		public WaitForBootRetryPolicy(CancellationToken cancellationToken, byte[] sharedSecret)
		{
			_cancellationToken = cancellationToken;
			_sharedSecret = sharedSecret;

			_policyBuilder = Policy
							.Handle<BLEDeviceDisconnectedException>()
							.Or<HIWaitsForRebootException>();
		}

		public Task<byte> Run(Func<CancellationToken, Task> onRetry, Func<byte[], CancellationToken, Task<byte>> retryFunc)
		{
			return _policyBuilder
							.WaitAndRetryAsync(_retryAttempts, retryNumber => _delayBetweenRetries,
							async (exception, timespan) => {
								logger.Trace("retryFunc threw exception {0}, will wait {1} seconds before next retryFunc execution", exception, timespan.Seconds);
								if (exception is HIWaitsForRebootException)
								{
									// We want the platform to be ready for new connections before attempting to wait for the HI to boot
									await onRetry(_cancellationToken);
								}
							}
							).ExecuteAsync((ctx) => {
								// Any exception type other than the two handled ones ends the run
								// at once, with no retry.
								return retryFunc(_sharedSecret, _cancellationToken);
							}, new Context());
		}
	}
}

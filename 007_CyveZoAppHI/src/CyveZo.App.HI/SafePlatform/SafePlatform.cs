using System;
using System.Collections.Generic;
using System.Threading;
using BLE;
using System.Threading.Tasks;

namespace CyveZo.App.HI.SafePlatform
{
	/// <summary>
	/// Serialises device operations. Only the entry at index 0 runs; when it finishes it removes
	/// itself and starts the next entry.
	/// </summary>
	public class OperationQueue<T>
	{
		List<SafeOperation<T>> operations = new List<SafeOperation<T>>();

		/**
		 * Safe Platform queues up all operations, which gets shifted out as answers to pending operations gets filled in.
		 * This has the side effect that multiple reads get queued up from ex. a UI callback. This would mean it would
		 * not be guarenteed that the last UI property change would actually be sent to the HI, as it might get queued up after
		 * a read of the same property.
		 * Therefore this function allows checking in the Safe Queue what the last operation was of that particular property, and
		 * determine if a notification should be sent.
		 */
		public bool ShouldNotify(IHIProperty p)
		{
			if (p.PreventNotification)
			{
				foreach (var operation in operations)
				{
					if (operation.OperationUUID == p.UUID)
					{
						return false;
					}
				}
			}
			return true;
		}

		public Task<T> InvokeRead(IBLEDevice device, Guid uuid, string name, SafeAction<T> action)
		{
			return Invoke(device, uuid, name, action, false);
		}

		public Task<T> InvokeWrite(IBLEDevice device, Guid uuid, string name, SafeAction<T> action)
		{
			return Invoke(device, uuid, name, action, true);
		}

		private async Task<T> Invoke(IBLEDevice device, Guid uuid, string name, SafeAction<T> action, bool isWrite)
		{
			T result;

			if (shouldQueueUp)
			{
				var op = new SafeOperation<T>(device, uuid, name, action, isWrite);
				// An empty list means nothing is in flight, so the new operation starts at once.
				// Otherwise it starts only after reaching the head.
				if (operations.Count == 0)
				{
					operations.Add(op);
					op.Invoke();
				}
				else
				{
					if (isWrite)
					{
						List<SafeOperation<T>> failedList = new List<SafeOperation<T>>();
						// Stops at index 1 so the running head is never cancelled. Only queued
						// writes to the same uuid are dropped in favour of this newer write; reads
						// stay. Example: with [W(a) running, R(a), W(a)] and a new W(a), only the
						// W(a) at index 2 is cancelled.
						for (int i = operations.Count - 1; i >= 1; i--)
						{
							var o = operations[i];
							if (o.OperationUUID == uuid && o.IsWrite)
							{
								failedList.Add(o);
							}
						}
						foreach (var failed in failedList)
						{
							operations.Remove(failed);
						}

						foreach (var failed in failedList)
						{
							// we must let the waiter know it has failed, but first remove it from the queue.
							failed.Cancel();
						}
					}

					operations.Add(op);
				}

				try
				{
					result = await op.WaitForCompletion();
				}
				finally
				{
					// remove itself from queue
					if (operations.Count > 0 && op == operations[0])
					{
						operations.RemoveAt(0);
						if (operations.Count > 0)
						{
							// invoke next op.
							operations[0].Invoke();
						}
					}
					else
					{
						operations.Remove(op);
					}
				}
			}
			else
			{
				result = await action.Invoke();
			}
			return result;
		}

		bool shouldQueueUp = true;

		/// <summary>
		/// The list is emptied before any waiter is failed. Their finally blocks then find nothing
		/// to remove and start no further operation.
		/// </summary>
		public void Disconnected(IBLEDevice device)
		{
			List<SafeOperation<T>> ops = new List<SafeOperation<T>>();
			ops.AddRange(operations);
			operations.Clear();
			foreach (var e in ops)
			{
				e.Failed(new global::BLE.BLEDeviceDisconnectedException(device));
			}
			operations.Clear();
		}
	}

	public class SafeOperation<T>
	{
		const int SafeOperationTimeout = 20000;

		public SafeOperation(IBLEDevice device, Guid uuid, string name, SafeAction<T> action, bool isWrite)
		{
			this.uuid = uuid;
			this.name = name;
			handle = new ManualResetEvent(false);
			Device = device;
			operation = action;
			IsWrite = isWrite;
		}

		SafeAction<T> operation;

		ManualResetEvent handle;

		Exception failedException;
		T result;
		bool completed;

		/// <summary>
		/// Times out after 20000 ms if neither Succeeded nor Failed ran. A stored failure,
		/// including a cancel, is rethrown here.
		/// </summary>
		internal async Task<T> WaitForCompletion()
		{
			await Task.Run(() => handle.WaitOne(SafeOperationTimeout));

			if (!completed)
			{
				throw new TimeoutBLEException(Device, string.Format("Could not complete {0} in time : {1}", name, uuid));
			}

			if (failedException != null)
			{
				throw failedException;
			}
			return result;
		}

		private static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<SafeOperation<T>>();

		internal void Failed(Exception ex)
		{
			completed = true;
			logger.Error(ex, "failed safe opeartion");
			failedException = ex;
			handle.Set();
		}

		internal void Succeeded(T res)
		{
			completed = true;
			result = res;
			handle.Set();
		}

		internal async Task Invoke()
		{
			try
			{
				// Cleared before starting so an earlier completion is not taken as this run's
				// result.
				completed = false;
				handle.Reset();
				Succeeded(await operation.Invoke());
			}
			catch (Exception ex)
			{
				Failed(ex);
			}
		}

		public bool IsWrite { get; set; }

		public IBLEDevice Device { get; private set; }

		public Guid OperationUUID { get { return uuid; } }

		Guid uuid;
		string name;

		internal void Cancel()
		{
			Failed(new BLEDeviceOperationCanceledException(Device, "Operation was cancelled"));
		}
	}
}

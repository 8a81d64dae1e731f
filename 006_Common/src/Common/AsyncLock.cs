using System;
using System.Threading;
using Nito.AsyncEx;

namespace Common
{
    /// <summary>
    /// A lock that can be awaited: <c>using (await asyncLock.LockAsync()) { ... }</c>. It is Nito.AsyncEx's lock.
    /// </summary>
    public sealed class AsyncLock
    {
        private readonly Nito.AsyncEx.AsyncLock _lock = new Nito.AsyncEx.AsyncLock();

        public AwaitableDisposable<IDisposable> LockAsync()
        {
            return _lock.LockAsync();
        }

        public AwaitableDisposable<IDisposable> LockAsync(CancellationToken cancellationToken)
        {
            return _lock.LockAsync(cancellationToken);
        }
    }
}

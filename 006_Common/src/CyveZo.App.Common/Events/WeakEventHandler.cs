/*
 * Ties an event subscription to an IDisposable, so disposing it removes the handler.
 */
using System;

namespace CyveZo.App.Common.Events
{
    public static class WeakEventHandler
    {
        /// <summary>
        /// Subscribes <paramref name="handler"/> through <paramref name="add"/>; disposing the result
        /// unsubscribes it through <paramref name="remove"/>.
        /// </summary>
        public static IDisposable Register<TDelegate>(Action<TDelegate> add, Action<TDelegate> remove, TDelegate handler)
        {
            add(handler);
            // The closure keeps the handler and the remove delegate until Dispose runs.
            return new Subscription(() => remove(handler));
        }

        private class Subscription : IDisposable
        {
            private Action _unsubscribe;

            public Subscription(Action unsubscribe)
            {
                _unsubscribe = unsubscribe;
            }

            public void Dispose()
            {
                _unsubscribe?.Invoke();
                // Clearing the delegate makes a second Dispose a no-op, so the handler is removed
                // only once.
                _unsubscribe = null;
            }
        }
    }
}

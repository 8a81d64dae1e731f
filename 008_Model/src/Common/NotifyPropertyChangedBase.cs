/*
 * Change batching here is static, so one BeginUpdating holds back notifications from every
 * instance on every thread at once. The counter and the pending list share one lock. Handlers
 * never run while that lock is held.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Common
{
    /// <summary>
    /// Base of the observable model objects. Between <see cref="BeginUpdating"/> and the matching <see cref="EndUpdating"/>
    /// change notifications are held back; the last EndUpdating raises each of them once, in order.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        private static readonly object sync = new object();
        /// <summary>
        /// Each entry pairs a sender with a property name. A repeated pair is kept once, at the
        /// place of its first raise.
        /// </summary>
        private static readonly List<(NotifyPropertyChangedBase Sender, string PropertyName)> pending = new List<(NotifyPropertyChangedBase, string)>();
        private static int updating;

        public event PropertyChangedEventHandler PropertyChanged;

        public static void BeginUpdating()
        {
            lock (sync)
            {
                updating++;
            }
        }

        public static void EndUpdating()
        {
            List<(NotifyPropertyChangedBase Sender, string PropertyName)> held;
            lock (sync)
            {
                // Nesting example: Begin, Begin, End leaves the counter at 1 and returns; the
                // second End brings it to 0 and flushes.
                if (--updating > 0)
                {
                    return;
                }
                // An EndUpdating with no matching Begin would drive the counter to -1. Resetting
                // it to 0 keeps later batching working, and the flush finds an empty list.
                updating = 0;
                // The held list is copied and cleared under the lock, then raised outside it. A
                // handler that raises further changes adds them to the fresh list.
                held = new List<(NotifyPropertyChangedBase, string)>(pending);
                pending.Clear();
            }
            foreach (var (sender, propertyName) in held)
            {
                sender.PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            lock (sync)
            {
                if (updating > 0)
                {
                    if (!pending.Contains((this, propertyName)))
                    {
                        pending.Add((this, propertyName));
                    }
                    return;
                }
            }
            // When no batch is open, the event is raised at once on the caller's thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(PropertyUtility.GetPropertyName(property));
        }
    }
}

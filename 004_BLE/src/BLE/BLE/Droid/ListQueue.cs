using System.Collections.Generic;

namespace BLE.Droid
{
    /// <summary>
    /// A queue whose items can also be looked through and removed from anywhere.
    /// Peek on an empty queue throws <see cref="System.ArgumentOutOfRangeException"/>; Dequeue gives the default.
    /// </summary>
    class ListQueue<T> : List<T>
    {
        public void Enqueue(T item)
        {
            Add(item);
        }

        public T Peek()
        {
            return this[0];
        }

        public T Dequeue()
        {
            if (Count == 0)
            {
                return default;
            }
            var item = this[0];
            RemoveAt(0);
            return item;
        }
    }
}

/*
 * A queued unit of work for a device. It holds a callback that runs when Start is called. It
 * records when it was created, started and completed, and reports those timings through ToString.
 * Start may run only once. Completed is called separately and only stamps the finish time, so the
 * caller decides when the work counts as done.
 */
using System;
using System.Runtime.CompilerServices;

namespace BLE.Droid
{
    class BLEDroidAction
    {
        /// <summary>
        /// Shared by all instances. Each constructor takes the current value and then increments
        /// it, so actions are numbered 0, 1, 2 in creation order.
        /// </summary>
        static int LiveCounter = 0;
        System.Action action;
        internal bool IsStarted = false;
        internal bool finish = false;
        int counter;
        string _actionName;
        internal BLEDroidDevice device;
        DateTime created;
        DateTime _startTime;
        DateTime completed;

        internal BLEDroidAction(BLEDroidDevice device, System.Action action, string actionName)
        {
            this.device = device;
            this.action = action;
            counter = LiveCounter++;
            created = DateTime.Now;
            _actionName = actionName;
        }

        internal void Start()
        {
            // A second call throws before the start time is touched, so the first start time is
            // kept.
            if (IsStarted)
            {
                throw new System.Exception("Already started");
            }
            _startTime = DateTime.Now;
            IsStarted = true;
            // The callback runs synchronously on the calling thread, after IsStarted is already
            // true.
            action.Invoke();
        }

        internal void Completed()
        {
            finish = true;
            completed = DateTime.Now;
        }

        /// <summary>
        /// Age since creation is always shown. Time since start is added once started, and once
        /// finished the start-to-completion span is also added: started at 10ms and completed at
        /// 35ms gives "completed in 25ms".
        /// </summary>
        public override string ToString()
        {
            if (!IsStarted)
            {
                return $">{counter}, {_actionName}, {device.UUID} {DateTime.Now.Subtract(created).TotalMilliseconds}ms not started";
            }
            else if (IsStarted && !finish)
            {
                return $">{counter}, {_actionName}, {device.UUID} {DateTime.Now.Subtract(created).TotalMilliseconds}ms started {DateTime.Now.Subtract(_startTime).TotalMilliseconds}ms";
            }
            else
            {
                return $">{counter}, {_actionName}, {device.UUID} {DateTime.Now.Subtract(created).TotalMilliseconds}ms started {DateTime.Now.Subtract(_startTime).TotalMilliseconds} completed in {completed.Subtract(_startTime).TotalMilliseconds}ms";
            }
        }

        /// <summary>
        /// Only the wrapped delegates are compared; device and name play no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ((BLEDroidAction)obj).action.Equals(action);
        }

        public override int GetHashCode()
        {
            return IsStarted.GetHashCode();
        }
    }
}

/*
 * Rx queue job with no data and a parameterless constructor.
 */
using SmartApp.Core.Rx;

namespace SmartApp.ViewModel.RxEvents
{
    public class BluetoothOnOffEvent : IRxQueueJob
    {
        public BluetoothOnOffEvent()
        {
        }
    }
}

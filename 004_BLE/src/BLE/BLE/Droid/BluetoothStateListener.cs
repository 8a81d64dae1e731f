using Android.Content;

namespace BLE.Droid
{
    /// <summary>
    /// Hands the Bluetooth broadcasts (adapter state, connection state, bond state) to <see cref="BLEDroidManager.OnReceive"/>.
    /// </summary>
    class BluetoothStateListener : BroadcastReceiver
    {
        private readonly BLEDroidManager _manager;

        internal BluetoothStateListener(BLEDroidManager manager)
        {
            _manager = manager;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _manager.OnReceive(context, intent);
        }
    }
}

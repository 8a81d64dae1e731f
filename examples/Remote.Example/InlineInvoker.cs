using BLE.XPlatform.RemoteCommunication;

namespace Remote.Example
{
    /// <summary>
    /// Runs each action of the BLE adapter at once, as the app's ConnectionService does.
    /// </summary>
    public sealed class InlineInvoker : IXBLEInvoker
    {
        public T Invoke<T>(IXBLAction<T> action) => action();
    }
}

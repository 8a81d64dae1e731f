// Stand-in for Android.Bluetooth's L2CAP sockets (Mono.Android). The app never opens one (its L2CAP publishing
// throws NotImplementedException), so the stand-in server socket accepts no connection.
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    public sealed class BluetoothServerSocket : Java.Lang.Object
    {
        private readonly TaskCompletionSource<BluetoothSocket> _accepted = new TaskCompletionSource<BluetoothSocket>();

        public Task<BluetoothSocket> AcceptAsync() => _accepted.Task;

        public void Close() => _accepted.TrySetCanceled(CancellationToken.None);
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        public Stream InputStream { get; } = new MemoryStream();

        public Stream OutputStream { get; } = new MemoryStream();
    }
}

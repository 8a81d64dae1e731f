// Stand-in for Android.Views Window and WindowManagerFlags (Mono.Android): an activity's window, of which the app sets
// and clears flags (full screen: the status bar hidden). The stand-in keeps the flags in its attributes, where a test reads them.
using System;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400
    }

    public sealed class WindowManagerLayoutParams : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; set; }
    }

    public sealed class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
    }
}

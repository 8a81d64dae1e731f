using System;
using Xamarin.Forms.Maps;

namespace SmartApp.Views.Controls
{
    /// <summary>
    /// A map that tells where the user tapped it.
    /// </summary>
    public class ExtendedMap : Map
    {
        public event EventHandler<MapTapEventArgs> Tapped;

        public void OnTap(Position position) => Tapped?.Invoke(this, new MapTapEventArgs(position));
    }

    public class MapTapEventArgs : EventArgs
    {
        public MapTapEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }
}

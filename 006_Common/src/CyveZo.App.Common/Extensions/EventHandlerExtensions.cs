/*
 * Raises a plain EventHandler with EventArgs.Empty and does nothing when nobody is subscribed.
 */
using System;

namespace CyveZo.App.Common.Extensions
{
    public static class EventHandlerExtensions
    {
        public static void Raise(this EventHandler handler, object sender)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }
    }
}

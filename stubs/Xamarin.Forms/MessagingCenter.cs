// Stand-in for Xamarin.Forms' MessagingCenter: a message, named by a string and sent by a TSender, reaches the
// callbacks subscribed to that name for that sender type, at once on the sender's thread. A subscription is held until
// its subscriber unsubscribes from the name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public static class MessagingCenter
    {
        private sealed class Subscription
        {
            public object Subscriber;
            public string Message;
            public Type SenderType;
            public Action<object> Callback;
        }

        private static readonly List<Subscription> subscriptions = new List<Subscription>();

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
        {
            if (subscriber == null || message == null || callback == null)
            {
                throw new ArgumentNullException(subscriber == null ? nameof(subscriber) : message == null ? nameof(message) : nameof(callback));
            }
            lock (subscriptions)
            {
                subscriptions.Add(new Subscription { Subscriber = subscriber, Message = message, SenderType = typeof(TSender), Callback = s => callback((TSender)s) });
            }
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.SenderType == typeof(TSender));
            }
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
            List<Subscription> receivers;
            lock (subscriptions)
            {
                receivers = subscriptions.Where(s => s.Message == message && s.SenderType.IsInstanceOfType(sender)).ToList();
            }
            foreach (var receiver in receivers)
            {
                receiver.Callback(sender);
            }
        }
    }
}

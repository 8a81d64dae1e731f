// Stand-in for MvvmCross's Messenger plugin (IMvxMessenger): messages published to the subscribers of their type.
// Subscriptions are held strongly until unsubscribed; a subscriber on the main thread is called back on the
// synchronization context it subscribed from (at once when the publisher is already on it, or where there is none).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }

    /// <summary>
    /// Not disposable here, whereas in MvvmCross disposing the token unsubscribes.
    /// </summary>
    public sealed class MvxSubscriptionToken
    {
        internal MvxSubscriptionToken(Type messageType, SynchronizationContext context, Action<object> deliver)
        {
            MessageType = messageType;
            Context = context;
            Deliver = deliver;
        }

        internal Type MessageType { get; }
        internal SynchronizationContext Context { get; }
        internal Action<object> Deliver { get; }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public sealed class MvxMessengerHub : IMvxMessenger
    {
        private readonly List<MvxSubscriptionToken> subscriptions = new List<MvxSubscriptionToken>();

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            // Holds the action strongly and keeps the caller's context; MvvmCross by default holds
            // it weakly and delivers through its main-thread dispatcher.
            var token = new MvxSubscriptionToken(typeof(TMessage), SynchronizationContext.Current, m => deliveryAction((TMessage)m));
            lock (subscriptions)
            {
                subscriptions.Add(token);
            }
            return token;
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage
        {
            lock (subscriptions)
            {
                subscriptions.Remove(token);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            List<MvxSubscriptionToken> receivers;
            lock (subscriptions)
            {
                receivers = subscriptions.Where(s => s.MessageType.IsInstanceOfType(message)).ToList();
            }
            foreach (var receiver in receivers)
            {
                if (receiver.Context == null || receiver.Context == SynchronizationContext.Current)
                {
                    receiver.Deliver(message);
                }
                else
                {
                    receiver.Context.Post(_ => receiver.Deliver(message), null);
                }
            }
        }
    }
}

using System;
using System.Reactive.Linq;

namespace SmartApp.Core.Rx
{
    public class DisposableSubject<T> : System.Reactive.Subjects.ISubject<T>, IDisposable
    {
        private readonly System.Reactive.Subjects.Subject<T> subject = new System.Reactive.Subjects.Subject<T>();

       // Subscribing to the observable directly causes a leak of System.Reactive.Subjects.AnonymousObserver,
       // which contains a reference to a PropertyChanged handler.
       // In this case strong references propagate from the observer to the BindingContext.
       // Thus whenever the subscription is created, the page gets leaked.
       // Wrap the subject with a DisposableSubject, so we would get the opportunity to clean the subscriptions on Disposal.

       private readonly System.Reactive.Disposables.CompositeDisposable subscriptions = new System.Reactive.Disposables.CompositeDisposable();

        public void OnCompleted()
        {
            subject.OnCompleted();
        }

        public void OnError(Exception error)
        {
            subject.OnError(error);
        }

        public void OnNext(T value)
        {
            subject.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var subscription = subject.Subscribe(observer);
            subscriptions.Add(subscription);
            return subscription;
        }

        public void Dispose()
        {
            subscriptions.Dispose();
        }
    }
}

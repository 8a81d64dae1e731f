using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace SmartApp.Core.Rx
{
    /// <summary>
    /// A queue of jobs: each job enqueued goes to the handlers subscribed for its type, one job at a time and in the
    /// order they were enqueued.
    /// </summary>
    public class RxQueuePubSub : IDisposable
    {
        private readonly Subject<IRxQueueJob> jobs = new Subject<IRxQueueJob>();
        private readonly IObservable<IRxQueueJob> queue;
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();

        public RxQueuePubSub()
        {
            // Synchronize serialises OnNext calls coming from several threads, so handlers run one
            // job at a time. Publish().RefCount() shares a single subscription to the subject
            // among all handlers. A Subject keeps nothing, so a job enqueued while no handler is
            // subscribed is lost.
            queue = jobs.Synchronize().Publish().RefCount();
        }

        public void Subscribe<TJob>(Action<TJob> handler) where TJob : IRxQueueJob
        {
            // OfType filters by runtime type: a job that matches several subscribed types goes to
            // each of their handlers.
            subscriptions.Add(queue.OfType<TJob>().Subscribe(handler));
        }

        public void Enqueue(IRxQueueJob job)
        {
            jobs.OnNext(job);
        }

        public void Dispose()
        {
            subscriptions.Dispose();
            jobs.Dispose();
        }
    }
}

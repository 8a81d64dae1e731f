namespace SmartApp.Core.Rx
{
    /// <summary>
    /// A job put in an <see cref="RxQueuePubSub"/>.
    /// </summary>
    public interface IRxQueueJob
    {
    }
}

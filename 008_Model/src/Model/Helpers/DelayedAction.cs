using System.Threading.Tasks;

namespace Model.Helpers
{
    /// <summary>
    /// An action run after a delay unless it is cancelled first. Nothing in the app schedules one yet, so cancelling
    /// finds nothing to stop.
    /// </summary>
    public class DelayedAction
    {
        public Task CancelAsync()
        {
            return Task.CompletedTask;
        }
    }
}

/*
 * Lets callers start a task without awaiting it: the async void wrapper awaits the task and logs
 * any exception, so none escapes it.
 */
using System.Threading.Tasks;
using Common.Logging;

namespace Model
{
    internal static class TaskExtensions
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(TaskExtensions));

        public static async void FireAndForgetSafeAsync(this Task task)
        {
            try
            {
                await task;
            }
            catch (System.Exception ex)
            {
                logger.Error(ex, "FireAndForgetSafeAsync exception");
            }
        }
    }
}

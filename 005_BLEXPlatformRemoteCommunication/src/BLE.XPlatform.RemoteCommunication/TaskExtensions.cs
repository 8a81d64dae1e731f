/*
 * Lets a caller start a task without awaiting it and still catch its exception, so a failure is
 * logged instead of going unobserved.
 */
using Common.Logging;
using System;
using System.Threading.Tasks;

namespace BLE.XPlatform.RemoteCommunication
{
    public static class TaskExtensions
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(TaskExtensions));
        public static async void FireAndForgetSafeAsync(this Task task)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                logger.Error(e, "FireAndForgetSafeAsync exception");
            }
        }
    }
}

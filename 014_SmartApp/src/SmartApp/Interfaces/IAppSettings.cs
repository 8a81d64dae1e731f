/*
 * Platform hooks that open app settings and apply the runtime log level.
 */
namespace SmartApp.Core.Interfaces
{
	public interface IAppSettings
    {
        void Open();
        void SetRuntimeLogLevel();
    }
}

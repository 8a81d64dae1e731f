/*
 * Lifecycle hooks a manager receives when the system becomes ready and when it shuts down.
 */
namespace Common
{
    public interface IManager
    {
        void OnManagerSystemReady();
        void OnManagerSystemShutdown();
    }
}

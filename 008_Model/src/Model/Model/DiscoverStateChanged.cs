/*
 * Declares a callback that receives the discovery state and its idle status in one call.
 */
namespace Model
{
    public delegate void DiscoverStateChanged(ConnectionManagerDiscoverState discoverState, ConnectionManagerDiscoverIdleStatus discoverIdleStatus);
}

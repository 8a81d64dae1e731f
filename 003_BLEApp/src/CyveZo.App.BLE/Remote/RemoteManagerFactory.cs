/*
 * Builds a new RemoteBLEManager for each CreateInstance call, all sharing the channel passed to
 * the constructor, and returns it as an already-completed object task.
 */
using Common;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BLE.Remote
{
    /// <summary>
    /// Class for creating a Remote manager. 
    /// </summary>
    public class RemoteManagerFactory : IManagerFactory, ICreator<object> 
    {
        private readonly IBLERemoteChannel _proxyConnect;
        public RemoteManagerFactory(IBLERemoteChannel proxyConnect)
        {
            _proxyConnect = proxyConnect;
        }

        /// <summary>
        /// The created manager still needs Initialize before devices can be created or incoming
        /// data accepted.
        /// </summary>
        public Task<object> CreateInstance()
        {
            return Task.FromResult((object)new RemoteBLEManager(_proxyConnect));
        }

        public List<System.Type> Dependencies
        {
            get
            {
                // Returns null rather than an empty list.
                return null;
            }
        }
        public ManagerInitializationMode InitializationMode
        {
            get
            {
                return ManagerInitializationMode.OnComponentResolve;
            }
        }
    }
}

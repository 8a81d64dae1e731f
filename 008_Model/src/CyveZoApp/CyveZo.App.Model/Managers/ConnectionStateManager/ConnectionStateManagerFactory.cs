/*
 * Creates a ConnectionStateManager by awaiting its five collaborators from the Singleton registry
 * and passing them to the constructor. Dependencies names the same five interface types, and
 * InitializationMode asks for eager creation when the app is in the background.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using CyveZo.App.Model.Managers;

namespace CyveZo.App.Model.Managers.ConnectionStateManager
{
    public class ConnectionStateManagerFactory: IManagerFactory, ICreator<object>
    {
        public async Task<object> CreateInstance()
        {
            var connectionManager = await Singleton.Get<global::Model.IConnectionManager>();
            var appStateManager = await Singleton.Get<IAppStateManager>();
            var bleManager = await Singleton.Get<global::BLE.IBLEManager>();
            var persistenceManger = await Singleton.Get<global::Persistence.IPersistenceManager>();
            var configurationManager = await Singleton.Get<global::Model.IConnectionManagerConfiguration>();

            return new ConnectionStateManager(connectionManager, appStateManager, bleManager, persistenceManger, configurationManager);
        }

        /// <summary>
        /// Each read returns a new list, and its entries must match the types awaited in
        /// CreateInstance.
        /// </summary>
        public List<System.Type> Dependencies => new List<System.Type>()
        {
            typeof(global::Model.IConnectionManager),
            typeof(IAppStateManager),
            typeof(global::BLE.IBLEManager),
            typeof(global::Persistence.IPersistenceManager),
            typeof(global::Model.IConnectionManagerConfiguration)
        };

        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.EagerWhenBackground;
    }
}

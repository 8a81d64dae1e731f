/*
 * Builds the connection manager: CreateInstance awaits eight services one after another from
 * Singleton and passes them, together with HearingInstrumentCheckerJSON.Services, to a new
 * FastConnectionManager. It then awaits that manager's Initialize and only then hands it back as
 * object. Dependencies names the same eight service types that CreateInstance fetches.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Model.MobileDevice;
using CyveZo.App.Model.PairingProvider;
using CyveZo.App.Tracing;
using CyveZo.App.HI;
using Persistence;
using BLE;
using Model;

namespace Model
{
    public class ConnectionManagerFactory : IManagerFactory, ICreator<object>
    {
        /// <summary>
        /// A failing Get or Initialize surfaces through the returned task, so no half-built manager
        /// is handed out.
        /// </summary>
        public async Task<object> CreateInstance()
        {
            /* Acquire all the required objects by awaiting for them */
            var pairingProvider = await Singleton.Get<IPairingProvider>();
            var connectionConfigurationManager = await Singleton.Get<IConnectionManagerConfiguration>();
            var persistenceManager = await Singleton.Get<IPersistenceManager>();
            var hearingModel = await Singleton.Get<IHearingModel>();
            var bleManager = await Singleton.Get<IBLEManager>();
            var hiPlatformDeviceManager = await Singleton.Get<IHIPlatformDeviceManager>();
            var mobileDeviceCapabilities = await Singleton.Get<IMobileDeviceCapabilities>();
            var tracer = await Singleton.Get<ITracer>();

            /* Construct the FastConnectionManager */
            var connectionManager = new FastConnectionManager(HearingInstrumentCheckerJSON.Services, pairingProvider, connectionConfigurationManager, persistenceManager, hearingModel, bleManager, hiPlatformDeviceManager, mobileDeviceCapabilities, tracer);

            /* Initialize it according to platform */
            await connectionManager.Initialize();

            return connectionManager;
        }

        /// <summary>
        /// A fresh list is built on each read. Keep it in step with the Get calls above when adding
        /// or removing a constructor argument.
        /// </summary>
        public List<System.Type> Dependencies =>
        new List<System.Type>
        {
            typeof(IPairingProvider),
            typeof(IConnectionManagerConfiguration),
            typeof(IPersistenceManager),
            typeof(IHearingModel),
            typeof(IBLEManager),
            typeof(IHIPlatformDeviceManager),
            typeof(IMobileDeviceCapabilities),
            typeof(ITracer)
        };

        /// <summary>
        /// Marks the product of this factory as one shared instance.
        /// </summary>
        public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Singleton;
    }
}

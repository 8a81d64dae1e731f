/*
 * Android pairing provider that only passes its persistence manager to the shared base.
 */
using CyveZo.App.Model.PairingProvider;
using Persistence;

namespace CyveZo.App.Model.Droid.PairingProvider
{
    public class DroidPairingProvider : BasePairingProvider
    {
        public DroidPairingProvider(IPersistenceManager persistenceManager) : base(persistenceManager)
        {
        }
    }
}

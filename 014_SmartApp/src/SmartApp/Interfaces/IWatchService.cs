using System.Collections.Generic;
using SmartApp.Core.Services.Programs;

namespace SmartApp.Core.Interfaces
{
    /// <summary>
    /// Interface to control when Programs should be sent from PHONE to WATCH
    /// </summary>
    public interface IWatchService
    {
        void SetAvailablePrograms(IList<Program> programs);
        void SignalPhoneAppWillTerminate();
        void Clear();
    }
}

/*
 * Exposes the current and live hearing systems, a settable demo mode flag, run-environment flags
 * and a checker factory, with two events for hearing system changes, one of them marked obsolete.
 */
using System.ComponentModel;
using Common;

namespace Model
{
    public interface IHearingModel : INotifyPropertyChanged
    {
        bool RunningInDevice { get; }
        bool RunningOnDroid { get; }

        ICreator<HearingInstrumentCheckerBase> HearingInstrumentCheckerFactory { get; }
        IHearingSystem CurrentHearingSystem { get; }
        IHearingSystem LiveHearingSystem { get; }
        bool DemoMode { get; set; }

        [System.Obsolete]
        event CurrentHearingSystemChanged CurrentHearingSystemChanged;
        event System.EventHandler<HearingSystemChangedEventArgs> HearingSystemChanged;
    }
}

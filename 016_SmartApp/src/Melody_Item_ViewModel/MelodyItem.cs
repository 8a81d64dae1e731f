/*
 * Wraps one melody as a selectable list entry. Selecting it marks it selected and asks the
 * connection service to play the melody and show its visual indication pattern together. It
 * listens on the main thread for device update messages: incompatible firmware disables the item,
 * and compatible firmware re-enables and deselects it. An unpair message triggers Clear, which
 * drops both subscriptions.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using Xamarin.Forms;

namespace SmartApp.ViewModel
{
    public class MelodyItem : ViewModelBase
    {
        private readonly VisualIndication visualIndication;
        private readonly IConnectionService connectionService;
        private ICommand selectionCommand;
        private MvxSubscriptionToken deviceUpdateToken;
        private MvxSubscriptionToken unpairDeviceToken;

        private bool selected;
        private bool enabled;

        /// <summary>
        /// Both subscriptions are made here and held as tokens until Clear releases them; a new
        /// item starts enabled and unselected.
        /// </summary>
        public MelodyItem(Melody melody, string name, VisualIndication visualIndication)
        {
            Name = name;
            Melody = melody;
            Enabled = true;
            Selected = false;
            this.visualIndication = visualIndication;
            connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            deviceUpdateToken = messenger.SubscribeOnMainThread<DeviceUpdateMessage>(OnDeviceUpdate);
            unpairDeviceToken = messenger.SubscribeOnMainThread<UnpairDeviceMessage>(HandleUnpairDeviceStateChanged);
        }

        public string Name { get; }

        public Melody Melody { get; }

        /// <summary>
        /// Built on first access and cached, so every binding reuses the same command.
        /// </summary>
        public ICommand SelectionCommand
        {
            get
            {
                if (selectionCommand == null)
                {
                    selectionCommand = new Command(async () =>
                    {
                        // Selected is set before playback starts, so the UI shows the choice at
                        // once; the melody and pattern requests run concurrently, and the command
                        // completes only when both have finished.
                        Selected = true;
                        var melodyTask = connectionService.PlayMelody(Melody);
                        var visualIndicationTask = connectionService.IndicatePattern(visualIndication);
                        await Task.WhenAll(melodyTask, visualIndicationTask);
                    });
                }
                return selectionCommand;
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            private set
            {
                enabled = value;
                RaisePropertyChanged(() => Enabled);
            }
        }

        public bool Selected
        {
            get { return selected; }
            private set
            {
                selected = value;
                RaisePropertyChanged(() => Selected);
            }
        }

        /// <summary>
        /// Resolves the messenger again rather than keeping a reference. Setting each token to null
        /// makes a second call, for instance after an unpair message, skip the unsubscribes already
        /// done.
        /// </summary>
        public override void Clear()
        {
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            if (deviceUpdateToken != null)
            {
                messenger.Unsubscribe<DeviceUpdateMessage>(deviceUpdateToken);
                deviceUpdateToken = null;
            }

            if (unpairDeviceToken != null)
            {
                messenger.Unsubscribe<UnpairDeviceMessage>(unpairDeviceToken);
                unpairDeviceToken = null;
            }
        }

        /// <summary>
        /// Any other status leaves Enabled and Selected unchanged.
        /// </summary>
        private void OnDeviceUpdate(DeviceUpdateMessage message)
        {
            if (message.Status == DeviceUpdateState.FirmwareUpdateIncompatibleFirmware)
            {
                Enabled = false;
            }
            else if (message.Status == DeviceUpdateState.FirmwareUpdateCompatibleFirmware)
            {
                Enabled = true;
                Selected = false;
            }
        }

        private  void HandleUnpairDeviceStateChanged(UnpairDeviceMessage message)
        {
            Clear();
        }
    }
}

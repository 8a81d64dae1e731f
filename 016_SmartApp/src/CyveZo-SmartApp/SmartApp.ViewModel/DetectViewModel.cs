/*
 * Drives a screen that scans for sound processors, merges detected left and right units into
 * paired rows, and bonds and connects to the row the user picks. Prepare resets the status flags,
 * hooks the detection service's collection and progress events and starts scanning. Each detection
 * arrives through CollectionChanged, is de-duplicated by serial number and placed into a
 * DetectedRow next to its bilateral partner. A 60-second DiscardableTimer ends an idle scan, and
 * Bluetooth state changes restart or stop it. PairAndConnectToSelectedItem stops scanning, stores
 * identifiers, detaches everything through Clear, publishes a trusted-bond message, bonds and then
 * connects.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using MvvmCross;
using SmartApp.Core;
using System.Collections.ObjectModel;
using MvvmCross.Plugin.Messenger;
using System.Linq;
using System.Collections.Generic;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Settings;
using System.Threading;
using SmartApp.Core.Services.Timers;
using SmartApp.ViewModel.Messages;
using SmartApp.ViewModel.Enumerations;
using SmartApp.Analytics;
using MvvmCross.Commands;

namespace SmartApp.ViewModel
{
    /// <summary>
    /// The constructors attach handlers to the messenger and the connection service, so Clear must
    /// run before the instance is dropped, or those handlers keep it alive and reacting.
    /// </summary>
    public class DetectViewModel : ViewModelBase
    {
        /// <summary>
        /// Passed to the timer by RestartDetectingTimer as TimeSpan.FromSeconds(60), so a scan may
        /// sit idle for one minute before the timeout handler runs.
        /// </summary>
        private const int DETECTING_TIME_IN_SECONDS = 60;

        private readonly IConnectionService connectionService;
        private readonly IDetectionService detectionService;
        private readonly ISettingsService settingsService;
        /// <summary>
        /// Static, so one lock is shared by every instance; it serializes the contains-check and
        /// add on detectedSerialNumberList in HandleNewItemDetected.
        /// </summary>
        private static readonly object discoverLock = new object();
        /// <summary>
        /// Serial numbers currently shown in DetectedRows; used to spot repeat detections and by
        /// the timeout handler to decide whether the scan found anything. Emptied at the start of
        /// every StartScanningAsync.
        /// </summary>
        private readonly IList<string> detectedSerialNumberList;
        /// <summary>
        /// Its Timeout event is hooked by RestartDetectingTimer and unhooked by the timeout
        /// handler, StopDetectingAsync and Clear.
        /// </summary>
        private readonly DiscardableTimer detectingTimer;
        private readonly IMvxMessenger messenger;

        /// <summary>
        /// Kept so Clear can unsubscribe; set to null afterwards so a second Clear skips the
        /// unsubscribe.
        /// </summary>
        private MvxSubscriptionToken connectionStatusToken;
        private IMvxAsyncCommand stopSearchingCommand;

        private bool isDetecting;
        private bool isConnecting;
        private bool isReadingInformation;
        private bool isPairing;
        private DetectedRow selectedRow;

        /// <summary>
        /// Read by HandleBluetoothStateChanged to choose between restarting detection and stopping
        /// it. StopDetectingAsync resets it to false, and the Bluetooth handler carries its earlier
        /// value across that reset.
        /// </summary>
        private bool shouldDetectWhenBluetoothStateOn;
        private bool detectCancellationIsPending;

        public DetectViewModel()
        {    
            // default constructor needed for mvx - do NOT remove.
            this.detectedSerialNumberList = new List<string>();
            // Services come from the MvvmCross IoC container, so they must be registered before
            // this view model is created.
            this.detectionService = Mvx.IoCProvider.Resolve<IDetectionService>();
            this.messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Subscribed on the main thread so OnConnectStatusChanged may touch bound state.
            this.connectionStatusToken = this.messenger.SubscribeOnMainThread<ConnectStatusMessage>(this.OnConnectStatusChanged);
            this.detectingTimer = new DiscardableTimer();
            this.settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            this.connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            // Detached again in Clear; without that the connection service keeps calling into this
            // instance.
            this.connectionService.BluetoothStateChanged += this.HandleBluetoothStateChanged;
            if (this.settingsService.DemoMode)
            {
                this.connectionService.SetDemoMode(false);
            }
        }

        /// <summary>
        /// Same setup as the parameterless constructor, except the detection service is supplied by
        /// the caller; the other services are still resolved from the container.
        /// </summary>
        public DetectViewModel(IDetectionService detectionService)
        {
            this.detectedSerialNumberList = new List<string>();
            this.detectionService = detectionService;
            this.messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            this.connectionStatusToken = this.messenger.SubscribeOnMainThread<ConnectStatusMessage>(this.OnConnectStatusChanged);
            this.detectingTimer = new DiscardableTimer();
            this.settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            this.connectionService = Mvx.IoCProvider.Resolve<IConnectionService>();
            this.connectionService.BluetoothStateChanged += this.HandleBluetoothStateChanged;
            if (this.settingsService.DemoMode)
            {
                this.connectionService.SetDemoMode(false);
            }
        }

        /// <summary>
        /// Detaches from the timer, messenger, detection service and connection service. Removing a
        /// delegate that is not attached does nothing in C#, and the token is null-checked, so
        /// repeated calls cause no harm. Called after pairing starts, on scan timeout and on a None
        /// connect status.
        /// </summary>
        public override void Clear()
        {
            if (this.detectingTimer != null)
            {
                this.detectingTimer.Timeout -= this.HandleDetectingTimeElapsed;
                // Drops any pending timeout so the handler cannot fire after teardown.
                this.detectingTimer.DiscardOldTimeouts();
            }

            if (this.connectionStatusToken != null)
            {
                this.messenger.Unsubscribe<ConnectStatusMessage>(this.connectionStatusToken);
                this.connectionStatusToken = null;
            }

            this.detectionService.DetectedSoundProcessors.CollectionChanged -= this.DetectedSoundProcessorsCollectionChanged;
            this.detectionService.ProgressChanged -= this.HandleDetectionProgressChanged;
            this.connectionService.BluetoothStateChanged -= this.HandleBluetoothStateChanged;
        }

        /// <summary>
        /// Resets the state flags, creates an empty row collection, hooks the detection events and
        /// starts a scan. It must run before anything reads DetectedRows or AnyDetectedSP.
        /// </summary>
        public override async void Prepare()
        {
            // The permission prompt is skipped in demo mode.
            AskUserForPermissions = !settingsService.DemoMode;
            this.IsReadingInformation = false;
            this.IsConnecting = false;
            this.IsDetecting = true;
            this.IsPairing = false;
            this.DetectedRows = new ObservableCollection<DetectedRow>();
            // Removing before adding leaves exactly one subscription each, even if Prepare runs
            // more than once.
            this.detectionService.DetectedSoundProcessors.CollectionChanged -= this.DetectedSoundProcessorsCollectionChanged;
            this.detectionService.ProgressChanged -= this.HandleDetectionProgressChanged;
            this.detectionService.DetectedSoundProcessors.CollectionChanged += this.DetectedSoundProcessorsCollectionChanged;
            this.detectionService.ProgressChanged += this.HandleDetectionProgressChanged;
            await this.StartScanningAsync();
        }

        public ObservableCollection<DetectedRow> DetectedRows { get; set; }

        /// <summary>
        /// Reads DetectedRows, so it needs Prepare to have created the collection first.
        /// </summary>
        public bool AnyDetectedSP { get { return DetectedRows.Any(); } }

        public DetectedRow SelectedRow
        {
            get
            {
                return this.selectedRow;
            }

            // Keeps IsSelected true on only the current row: the old row is cleared before the new
            // one is set. Assigning null just deselects. CanPair is raised because it depends on
            // this value.
            set
            {
                if (this.selectedRow != null)
                {
                    this.selectedRow.IsSelected = false;
                }

                this.selectedRow = value;

                if (this.selectedRow != null)
                {
                    this.selectedRow.IsSelected = true;
                }

                this.RaisePropertyChanged(() => this.SelectedRow);
                this.RaisePropertyChanged(() => this.CanPair);
            }
        }

        public IMvxAsyncCommand StopSearchingCommand
        {
            // Created lazily on first read and reused after that.
            get { return this.stopSearchingCommand ?? (this.stopSearchingCommand = new MvxAsyncCommand(async () => await this.StopSearching())); }
        }

        public string StopSearchingText { get { return TextSource.GetText("Connect.StopSearching"); } }

        /// <summary>
        /// Returns the same text as IsPairingText; both are refreshed whenever IsReadingInformation
        /// is set.
        /// </summary>
        public string IsSearchingText
        {
            get
            {
                return GetTextDescribingCurrentStatus();
            }
        }

        public string IsPairingText
        {
            get
            {
                return GetTextDescribingCurrentStatus();
            }
        }

        public string PairSoundProcessorText
        {
            get
            {
                return TextSource.GetText("GUI.Generic.Continue");
            }
        }

        public bool IsConnecting
        {
            get
            {
                return this.isConnecting;
            }

            set
            {
                this.isConnecting = value;
                this.RaisePropertyChanged(() => this.IsConnecting);
            }
        }

        public bool IsDetecting
        {
            get
            {
                return isDetecting;
            }
            set
            {
                isDetecting = value;
                RaisePropertyChanged(() => IsDetecting);
            }
        }

        /// <summary>
        /// True only with a selected row and no pairing in progress, so pairing cannot start twice.
        /// </summary>
        public bool CanPair
        {
            get
            {
                return this.SelectedRow != null && !this.IsPairing;
            }
        }

        public bool IsPairing
        {
            get
            {
                return this.isPairing;
            }
            set
            {
                this.isPairing = value;
                this.RaisePropertyChanged(() => this.IsPairing);
                this.RaisePropertyChanged(() => this.CanPair);
            }
        }

        /// <summary>
        /// Computed from the backing fields on each read.
        /// </summary>
        public bool CanAbortSearch
        {
            get
            {
                return !this.isReadingInformation && !this.isConnecting && !this.isPairing;
            }
        }

        public bool ShouldSetPairingConfirmation { set; get; }

        /// <summary>
        /// Write-only; each assignment refreshes both status texts, which depend on the current
        /// connecting and detection state.
        /// </summary>
        private bool IsReadingInformation
        {
            set
            {
                this.isReadingInformation = value;
                this.RaisePropertyChanged(() => this.IsPairingText);
                this.RaisePropertyChanged(() => this.IsSearchingText);
            }
        }

        public string DialogLocationRationalTitle { get { return TextSource.GetText("Notification.Location.PairingRational.Title"); } }

        public string DialogLocationRationalText { get { return TextSource.GetText("Notification.Location.PairingRational.Text"); } }

        public string DialogLocationRationalAcknowledge { get { return TextSource.GetText("Acknowledge"); } }

        public string DialogLocationGoToSettingTitle { get { return TextSource.GetText("Notification.Location.PairingRationalSetting.Title"); } }

        public string DialogLocationGoToSettingText { get { return TextSource.GetText("Notification.Location.PairingRationalSetting.Text"); } }

        public string DialogLocationGoToSettingCancel { get { return TextSource.GetText("Cancel"); } }

        public string DialogLocationGoToSettingAcknowledge { get { return TextSource.GetText("Notification.Location.PairingRationalSetting.Acknowledge"); } }
        /// <summary>
        /// Set in Prepare to true unless demo mode is active.
        /// </summary>
        public bool AskUserForPermissions { get; private set; }

        /// <summary>
        /// With a selected row, it stores identifiers, bonds and connects to that row's processors.
        /// With no row but already arranged processors, it connects to those. With neither, it only
        /// stops scanning and sets the status flags.
        /// </summary>
        public async Task PairAndConnectToSelectedItem()
        {
            this.IsDetecting = false;
            this.IsPairing = true;

            // Scanning stops before the rows are touched, and ProcessesDetectedItem ignores
            // detections while isPairing is true, so the rows stay fixed during pairing.
            await this.StopDetectingAsync();

            if (this.SelectedRow != null)
            {
                // Only the chosen row stays on screen while pairing runs.
                this.ClearDetectedItemsButKeepSelected();

                try
                {
                    IDetectInfo leftDetectInformation = null;
                    IDetectInfo rightDetectInformation = null;

                    if (SelectedRow.RightDetectedItemWrapper != null)
                    {
                        this.IsReadingInformation = false;
                        this.IsConnecting = true;
                    }

                    if (SelectedRow.LeftDetectedItemWrapper != null)
                    {
                        this.IsReadingInformation = false;
                        this.IsConnecting = true;
                    }

                    // In demo mode no identifiers are stored and both detect infos stay null, so
                    // CreateBond and Connect receive nulls; the row only decides
                    // DemoModeIsBilateral.
                    if (this.settingsService.DemoMode)
                    {
                        // A side replaced by the placeholder wrapper from HandleItemRemoved is
                        // non-null too, so it counts toward bilateral here.
                        this.settingsService.DemoModeIsBilateral = this.SelectedRow.RightDetectedItemWrapper != null && this.SelectedRow.LeftDetectedItemWrapper != null;
                    }
                    else
                    {
                        if (SelectedRow.RightDetectedItemWrapper != null)
                        {
                            this.settingsService.SetSoundProcessorIdentifier(Side.Right, this.SelectedRow.RightDetectedItemWrapper.DetectInfo.Guid.ToString());
                            rightDetectInformation = SelectedRow.RightDetectedItemWrapper.DetectInfo;
                        }

                        if (SelectedRow.LeftDetectedItemWrapper != null)
                        {
                            this.settingsService.SetSoundProcessorIdentifier(Side.Left, this.SelectedRow.LeftDetectedItemWrapper.DetectInfo.Guid.ToString());
                            leftDetectInformation = SelectedRow.LeftDetectedItemWrapper.DetectInfo;
                        }
                    }

                    // important that the detect view model is cleared prior to start of new connect view model.
                    this.Clear();

                    // Both sides present publishes ShouldStartBilateral; one side present
                    // publishes ShouldStart.
                    if (leftDetectInformation != null && rightDetectInformation != null)
                    {
                        this.messenger.Publish(new TrustedBondStageMessage(this) { TrustedBondPhase = TrustedBondPhase.ShouldStartBilateral });
                    }
                    else
                    {
                        this.messenger.Publish(new TrustedBondStageMessage(this) { TrustedBondPhase = TrustedBondPhase.ShouldStart });
                    }
                    
                    // Any exception from the steps inside try, including this bond, is caught
                    // below: scanning stops, identifiers are blanked and Clear runs again.
                    await this.detectionService.CreateBond(leftDetectInformation, rightDetectInformation);

                    this.SetInitialSoundProcessorModelSetup(leftDetectInformation, rightDetectInformation);

                    // Stored identifiers are blanked after bonding; Connect receives the detect
                    // infos directly instead.
                    this.ClearSoundProcessorIdentifiers();
                    this.connectionService.Connect(leftDetectInformation, rightDetectInformation);
                }
                catch
                {
                    await StopDetectingAsync();
                    ClearSoundProcessorIdentifiers();
                    this.Clear();
                }
            }
            else if (this.connectionService.HasArrangedSoundProcessors)
            {
                // sound processor(s) already bonded 
                await this.StopDetectingAsync();
                // Sets the status flags for the path where processors were bonded earlier.
                this.IsConnecting = true;
                this.IsDetecting = true;
                this.IsPairing = false;
                await this.connectionService.Connect(true);
            }
        }

        /// <summary>
        /// With both sides present, the right side's model is written last and wins; with only the
        /// left present, the left model is stored.
        /// </summary>
        private void SetInitialSoundProcessorModelSetup(IDetectInfo leftDetectInformation, IDetectInfo rightDetectInformation)
        {
            if (leftDetectInformation != null)
            {
                this.settingsService.InitialSoundProcessorModelSetup = Constants.GetSoundProcessorModelFromDeviceModel(leftDetectInformation.Model);
            }

            if (rightDetectInformation != null)
            {
                this.settingsService.InitialSoundProcessorModelSetup = Constants.GetSoundProcessorModelFromDeviceModel(rightDetectInformation.Model);
            }
        }

        /// <summary>
        /// With Bluetooth off, it sets the pending flag and stops searching instead of scanning.
        /// With Bluetooth on, it restarts the timeout, cancels any connect attempt, re-hooks the
        /// collection handler and starts the scan.
        /// </summary>
        public async Task StartScanningAsync()
        {
            this.detectedSerialNumberList.Clear();

            if (!this.connectionService.IsBluetoothEnabled)
            {
                this.shouldDetectWhenBluetoothStateOn = true;
                await this.StopSearching();
            }
            else
            {
                // The timer restarts before scanning, so the 60-second window counts from this
                // call.
                this.RestartDetectingTimer();

                this.connectionService.StopConnect();
                // Removing then adding keeps one subscription, since StopDetectingAsync unhooks
                // this handler.
                this.detectionService.DetectedSoundProcessors.CollectionChanged -= this.DetectedSoundProcessorsCollectionChanged;
                this.detectionService.DetectedSoundProcessors.CollectionChanged += this.DetectedSoundProcessorsCollectionChanged;
                this.detectionService.StartScanning();
            }
        }

        /// <summary>
        /// Clears the busy flags before stopping so the status texts and CanAbortSearch reflect an
        /// idle screen.
        /// </summary>
        public async Task StopSearching()
        {
            this.IsConnecting = false;
            this.IsReadingInformation = false;
            this.IsDetecting = false;
            await this.StopDetectingAsync();
        }

        /// <summary>
        /// Only index 0 of NewItems and OldItems is read, so each change is expected to carry one
        /// item. A change with new items goes to the new-item path before the Remove check.
        /// </summary>
        private void DetectedSoundProcessorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                HandleNewItemDetected((IDetectInfo)e.NewItems[0]);
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                HandleItemRemoved((IDetectInfo)e.OldItems[0]);
            }
        }

        /// <summary>
        /// A serial seen before is removed and then added again, so its row takes the fresh data.
        /// Example: right unit R1 is seen again, its old wrapper is replaced or its row dropped,
        /// then the new info is merged back in.
        /// </summary>
        private void HandleNewItemDetected(IDetectInfo detectInfo)
        {
            lock (discoverLock)
            {
                if (!detectedSerialNumberList.Contains(detectInfo.SerialNumber))
                {
                    this.ProcessesDetectedItem(detectInfo);
                }
                else
                {
                    this.HandleItemRemoved(detectInfo);
                    this.ProcessesDetectedItem(detectInfo);
                }
            }

        }

        /// <summary>
        /// If the row's other side is missing, the whole row is removed, with deselection first if
        /// it was selected. Otherwise only this side is replaced by a placeholder that has empty
        /// strings, Guid.Empty and the partner's serial number, so the partner stays listed.
        /// </summary>
        private void HandleItemRemoved(IDetectInfo detectInfo)
        {
            detectedSerialNumberList.Remove(detectInfo.SerialNumber);

            if (detectInfo.Side == Side.Right)
            {
                DetectedRow row = this.DetectedRows.FirstOrDefault(d => d.RightDetectedItemWrapper?.DetectInfo?.SerialNumber == detectInfo.SerialNumber);
                if (row != null)
                {
                    if (row.LeftItemIsMissing)
                    {
                        if (row == this.SelectedRow)
                        {
                            this.SelectedRow = null;
                        }
                        this.DetectedRows.Remove(row);
                    }
                    else
                    {
                        row.RightDetectedItemWrapper = new DetectedRow.DetectedItemWrapper(
                            new DetectInfo(Side.Right, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, row.LeftDetectedItemWrapper?.DetectInfo?.SerialNumber, System.Guid.Empty)
                            );
                    }
                    // Raised because changing a wrapper property inside a row does not change the
                    // collection itself.
                    this.RaisePropertyChanged(() => DetectedRows);
                }
            }
            else if (detectInfo.Side == Side.Left)
            {
                DetectedRow row = this.DetectedRows.FirstOrDefault(d => d.LeftDetectedItemWrapper?.DetectInfo?.SerialNumber == detectInfo.SerialNumber);
                if (row != null)
                {
                    if (row.RightItemIsMissing)
                    {
                        if (row == this.SelectedRow)
                        {
                            this.SelectedRow = null;
                        }
                        this.DetectedRows.Remove(row);
                    }
                    else
                    {
                        row.LeftDetectedItemWrapper = new DetectedRow.DetectedItemWrapper(
                            new DetectInfo(Side.Left, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, row.RightDetectedItemWrapper?.DetectInfo?.SerialNumber, System.Guid.Empty)
                            );
                    }
                    this.RaisePropertyChanged(() => DetectedRows);
                }
            }

            this.RaisePropertyChanged(() => SelectedRow);
            this.RaisePropertyChanged(() => AnyDetectedSP);
            this.RaisePropertyChanged(() => this.CanPair);
        }

        /// <summary>
        /// Records the serial, then joins the row whose opposite side's serial equals
        /// BilaterallyPairedToSerialNumber, or else adds a new row. The DetectedRow constructor
        /// takes the right wrapper first. Example: left L1 paired to R1 arrives while a row holds
        /// R1, so it fills that row's left side; with no R1 row, a new row gets (null, L1).
        /// </summary>
        private void AddDetectInformation(IDetectInfo detectInfo)
        {
            var detectItemWrapper = new DetectedRow.DetectedItemWrapper(detectInfo);
            detectedSerialNumberList.Add(detectInfo.SerialNumber);

            if (detectInfo.Side == Side.Right)
            {
                DetectedRow leftSP = this.DetectedRows.FirstOrDefault(i => (i.LeftDetectedItemWrapper != null && i.LeftDetectedItemWrapper.DetectInfo.SerialNumber == detectInfo.BilaterallyPairedToSerialNumber));
                if (leftSP != null)
                {
                    leftSP.RightDetectedItemWrapper = detectItemWrapper;
                }
                else
                {
                    DetectedRows.Add(new DetectedRow(detectItemWrapper, null));
                }
            }
            else if (detectInfo.Side == Side.Left)
            {
                DetectedRow rightSP = this.DetectedRows.FirstOrDefault(i => (i.RightDetectedItemWrapper != null && i.RightDetectedItemWrapper.DetectInfo.SerialNumber == detectInfo.BilaterallyPairedToSerialNumber));
                if (rightSP != null)
                {
                    rightSP.LeftDetectedItemWrapper = detectItemWrapper;
                }
                else
                {
                    DetectedRows.Add(new DetectedRow(null, detectItemWrapper));
                }
            }

            this.RaisePropertyChanged(() => DetectedRows);
            this.RaisePropertyChanged(() => AnyDetectedSP);
            this.RaisePropertyChanged(() => SelectedRow);
            this.RaisePropertyChanged(() => this.CanPair);
        }

        /// <summary>
        /// Detections are ignored while pairing or connecting. IsReadingInformation is true while
        /// the item is added and false again once it is done.
        /// </summary>
        private void ProcessesDetectedItem(IDetectInfo detectInfo)
        {
            if (this.isPairing || this.isConnecting)
            {
                return;
            }
            this.IsReadingInformation = true;

            // only processes live data
            if (detectInfo != null)
            {
                // The flags are checked again, and the serial is dropped, in case pairing or
                // connecting began after the first check.
                if (this.isPairing || this.isConnecting)
                {
                    detectedSerialNumberList.Remove(detectInfo.SerialNumber);
                    return;
                }
                this.AddDetectInformation(detectInfo);
                this.IsReadingInformation = false;
            }
            else
            {
                this.IsReadingInformation = false;
            }
        }

        /// <summary>
        /// Removing before adding keeps one handler, and SetTimeoutAndDiscardOldTimeouts replaces
        /// any earlier pending timeout, so only the newest 60-second countdown counts.
        /// </summary>
        private void RestartDetectingTimer()
        {
            this.detectingTimer.Timeout -= this.HandleDetectingTimeElapsed;
            this.detectingTimer.Timeout += this.HandleDetectingTimeElapsed;
            this.detectingTimer.SetTimeoutAndDiscardOldTimeouts(TimeSpan.FromSeconds(DETECTING_TIME_IN_SECONDS));
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void HandleDetectingTimeElapsed(object sender, EventArgs eventArgs)
        {
            this.detectingTimer.Timeout -= this.HandleDetectingTimeElapsed;

            if (this.isConnecting || this.isReadingInformation || this.isPairing || this.detectedSerialNumberList.Any())
            {
                return;
            }

            await this.StopDetectingAsync();

            // Checks the rows, which is a separate check from the serial list tested above.
            if (!AnyDetectedSP)
            {
                this.messenger.Publish(new GuidedConnectStatusMessage(this) { GuidedConnectStatus = GuidedConnectStatusType.SoundProcessorDetectError });
            }
            this.Clear();
        }

        /// <summary>
        /// The timeout and the collection handler are removed before the scan is awaited to stop,
        /// so late detections arriving during StopScanning are not added.
        /// </summary>
        private async Task StopDetectingAsync()
        {
            this.detectingTimer.Timeout -= this.HandleDetectingTimeElapsed;
            this.detectingTimer.DiscardOldTimeouts();
            this.shouldDetectWhenBluetoothStateOn = false;
            this.detectCancellationIsPending = true;
            this.detectionService.DetectedSoundProcessors.CollectionChanged -= this.DetectedSoundProcessorsCollectionChanged;

            await this.detectionService.StopScanning();
        }

        /// <summary>
        /// Priority order: connecting text first, then the searching title plus a description on a
        /// new line when any rows exist, then the plain searching text.
        /// </summary>
        private string GetTextDescribingCurrentStatus()
        {
            if (this.IsConnecting)
            {
                return TextSource.GetText("GuidedConnect.Connecting.List");
            }
            else if (AnyDetectedSP)
            {
                var title = TextSource.GetText("MainScreen.ConnectStatus.Searching");
                var description = TextSource.GetText("GuidedConnect.Paired.Description03");
                return title + System.Environment.NewLine + description;
            }
            else
            {
                return TextSource.GetText("MainScreen.ConnectStatus.Searching");
            }
        }

        /// <summary>
        /// Used when Bluetooth turns on while detection was pending: it empties the list and starts
        /// a fresh scan.
        /// </summary>
        private async Task ClearDetectedItemsAndRestartDetection()
        {
            ClearDetectedItems();
            IsDetecting = true;
            await StartScanningAsync();
        }

        /// <summary>
        /// Writes the selectedRow field directly, skipping the setter; the rows are being discarded
        /// anyway.
        /// </summary>
        private void ClearDetectedItems()
        {
            this.selectedRow = null;
            this.DetectedRows.Clear();
            this.IsConnecting = false;
            this.IsDetecting = false;
            this.IsPairing = false;
            this.RaisePropertyChanged(() => this.DetectedRows);
        }

        private void ClearDetectedItemsButKeepSelected()
        {
            // Walks backwards so RemoveAt does not shift indexes not yet visited.
            for (int i = this.DetectedRows.Count - 1; i >= 0; i--)
            {
                if (this.DetectedRows[i] != this.SelectedRow)
                {
                    this.DetectedRows.RemoveAt(i);
                }
            }
            this.RaisePropertyChanged(() => this.DetectedRows);
        }

        /// <summary>
        /// Both sides are blanked with an empty string.
        /// </summary>
        private void ClearSoundProcessorIdentifiers()
        {
            foreach (Side side in new Side[] { Side.Right, Side.Left })
            {
                this.settingsService.SetSoundProcessorIdentifier(side, string.Empty);
            }
        }

        /// <summary>
        /// Only ConnectionProgressStatus.None tears this view model down; every other status is
        /// ignored.
        /// </summary>
        private void OnConnectStatusChanged(ConnectStatusMessage message)
        {
            switch (message.Status)
            {
                case ConnectionProgressStatus.None:
                    {
                        this.Clear();
                        return;
                    }
                default:
                    return;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void HandleBluetoothStateChanged(object sender, EventArgs e)
        {
            if (this.connectionService.IsBluetoothEnabled && this.shouldDetectWhenBluetoothStateOn)
            {
                await ClearDetectedItemsAndRestartDetection();
                return;
            }
            else
            {
                var shouldReDetectWhenBluetoothStateOn = this.shouldDetectWhenBluetoothStateOn || this.detectionService.CurrentProgress != DetectionProgress.None;
                await this.StopDetectingAsync();
                this.shouldDetectWhenBluetoothStateOn = shouldReDetectWhenBluetoothStateOn;
                this.selectedRow = null;
                this.DetectedRows.Clear();
                await this.RaisePropertyChanged(() => this.DetectedRows);
                await this.StartScanningAsync();
                return;
            }
        }

        /// <summary>
        /// SearchingEnd marks information as being read, while None and SearchingStart clear that
        /// mark; any other progress value leaves it unchanged.
        /// </summary>
        private void HandleDetectionProgressChanged(object sender, EventArgs e)
        {
            switch (this.detectionService.CurrentProgress)
            {
                case DetectionProgress.None: this.IsReadingInformation = false; break;
                case DetectionProgress.SearchingStart: this.IsReadingInformation = false; break;
                case DetectionProgress.SearchingEnd: this.IsReadingInformation = true; break;
            }
        }
    }
}

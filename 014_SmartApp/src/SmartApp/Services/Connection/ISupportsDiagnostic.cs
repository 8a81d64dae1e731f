using System;

namespace SmartApp.Core.Services.Connection
{
    /// <summary>
    /// Interface for managing things during the Diagnostic Phase before App can connect to Sound Processors
    /// </summary>
    public interface ISupportsDiagnostic
    {
        /// <summary>
        /// Occurs when state has changed for sound processor.
        /// </summary>
        event EventHandler<SoundProcessorStateChangedEventArgs> SoundProcessorStateChanged;

        /// <summary>
        /// User input is required for BT pairing.
        /// </summary>     
        event EventHandler TrustedBondRequired;

        event EventHandler BluetoothStateChanged;

        // Returns if Bt is enabled
        bool IsBluetoothEnabled();

        bool HasArrangedSoundProcessors { get; }

        bool TrustedBondIsRequired { get; }

        bool HasSoundProcessorDataInRepositoryOnSide(Side side);

        bool IsSoundProcessorPairedOnSide(Side side);

        bool IsSoundProcessorRecentlyDetectedOnSide(Side side);

        bool IsSoundProcessorConnectedOnSide(Side side);

        bool IsSoundProcessorPresentOnSide(Side side);

        SoundProcessorState GetCurrentSoundProcessorState(Side side);

        bool HasInformationAboutPairedState();

        DiagnosticConfiguration GetConfiguration();
    }
}

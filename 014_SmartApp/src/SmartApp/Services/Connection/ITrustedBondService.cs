/*
 * Runs the trusted-bond procedure through StartProcedure and StopProcedure and exposes its current
 * stage. It raises events for stage changes, setup completion, connection loss and elapsed time,
 * and can clear stored bond data.
 */
using System;

namespace SmartApp.Core.Services.Connection
{
    public interface ITrustedBondService
    {
        event EventHandler TrustedBondStateChanged;

        event EventHandler TrustedBondSetupCompleted;

        event EventHandler TrustedBondConnectionLost;

        event EventHandler TrustedBondTimeElapsed;

        TrustedBondStage CurrentStage { get; }

        void StartProcedure();

        void StopProcedure();

        void ClearTrustedBondInformation();
    }
}

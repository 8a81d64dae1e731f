/*
 * Describes a stepwise consent flow with current and previous steps and an iterator;
 * SubmitStatusForCurrentStep records a state, and Change reports the resulting consent state.
 */
using System;
using Model.Consent;

namespace Model
{
    public interface IConsentContext
    {
        event EventHandler<IConsentState> Change;
        event EventHandler WillExit;
        void SubmitStatusForCurrentStep(ConsentStepState state);
        
        ConsentInfo ConsentInfo { get; }
        IConsentState ConsentState { get; }
        ConsentCheckboxInfo CurrentStep { get; set; }
        ConsentCheckboxInfo PreviousStep { get; }
        IStateIterator Iterator { get; }
    }
}

/*
 * Stepwise walk over consent checkboxes. Each ConsentCheckboxInfo maps to a ConsentStepState, and
 * MoveNext reports whether the walk advanced.
 */
using System.Collections.Generic;
using Model.Consent;

namespace Model
{
    public interface IStateIterator
    {
        ConsentCheckboxInfo PeakNextStep();

        bool MoveNext(ConsentStepState stepState);

        void SetStepState(ConsentStepState stepState);

        void ResetConsentState();

        IDictionary<ConsentCheckboxInfo, ConsentStepState> ConsentSteps { get; }

        int TotalSteps { get; }
    }
}

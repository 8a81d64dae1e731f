/*
 * Reads a user's consent answers from a consent context and derives three things: whether all
 * required steps were accepted, whether all optional steps were accepted, and a compact text form
 * of the optional answers. The derived properties query the context's iterator on every access, so
 * they show its current step states and not a snapshot. ConsentResult and HasRetriedErrorOnce are
 * plain values that callers set and that are stored here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Model.Consent;

// ReSharper disable CheckNamespace
namespace Model
{
    public class ConsentResponse
    {
        private readonly IConsentContext _consentContext;

        public ConsentResponse(IConsentContext consentContext)
        {
            _consentContext = consentContext;
        }

        public string ConsentId
        {
            get
            {
                return _consentContext.ConsentInfo.ConsentId;
            }
        }

        public bool IsServicesGivenByUser
        {
            get
            {
                // All() is true on an empty set, so with no required steps this reports true.
                // IsAnalyticGivenByUser behaves the same way for optional steps.
                return _consentContext.Iterator.ConsentSteps.Where(cb => cb.Key.IsRequired).All(cb => cb.Value == ConsentStepState.Accepted);
            }
        }

        public bool IsAnalyticGivenByUser
        {
            get
            {
                return _consentContext.Iterator.ConsentSteps.Where(cb => cb.Key.IsRequired == false).All(cb => cb.Value == ConsentStepState.Accepted);
            }
        }

        public IDictionary<ConsentCheckboxInfo, ConsentStepState> DetailedConsentAnswer
        {
            get
            {
                return _consentContext.Iterator.ConsentSteps;
            }
        }

        public ConsentResult ConsentResult { get; set; }

        public bool HasRetriedErrorOnce { get; set; }

        public string OptionalConsent
        {
            get
            {
                return OptionalConsentBuilder();
            }
        }

        /// <summary>
        /// Builds "id=True,id=False" from the non-required steps in dictionary enumeration order.
        /// Any state other than Accepted, Declined included, is written as False.
        /// </summary>
        private string OptionalConsentBuilder()
        {
            var sb = new StringBuilder();
            foreach (var consentStep in DetailedConsentAnswer)
            {
                if (consentStep.Key.IsRequired == false)
                {
                    var consentValue = false;
                    if (consentStep.Value == ConsentStepState.Accepted)
                    {
                        consentValue = true;
                    }
                    else if (consentStep.Value == ConsentStepState.Declined)
                    {
                        consentValue = false;
                    }

                    sb.Append(string.Format("{0}={1},", consentStep.Key.Id, consentValue));
                }
            }

            //remove ","
            if (sb.Length > 0)
            {
                // With no optional steps the builder is empty, and the guard keeps Remove away
                // from index -1. The result is then an empty string.
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString();
        }
    }
}

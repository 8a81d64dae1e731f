/*
 * Contract for showing a titled message to the user with a severity level and a set of response
 * options.
 */
using System.Collections.Generic;

namespace Common.ErrorHandling
{
    public interface IMessagePresenter
    {
        void PresentMessage(MessageLevel level, string title, string message, IEnumerable<IResponseOption> responseOptions);
    }
}

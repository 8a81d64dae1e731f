// Stand-in for MvvmCross's MvxPresentationHint and MvxBundle: a hint to the presenter carrying a bundle of strings.
using System.Collections.Generic;

namespace MvvmCross.ViewModels
{
    public class MvxBundle
    {
        public MvxBundle(IDictionary<string, string> data)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }
    }

    public abstract class MvxPresentationHint
    {
        protected MvxPresentationHint(MvxBundle body)
        {
            Body = body;
        }

        public MvxBundle Body { get; }
    }
}

// Stand-in for MvvmCross's localization (MvvmCross.Localization): texts by namespace, type and key, looked up
// through the IMvxTextProvider registered in Mvx.IoCProvider; a text not found (or no provider yet) is null.
namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
    }

    public interface IMvxLanguageBinder
    {
        string GetText(string key);
    }

    public class MvxLanguageBinder : IMvxLanguageBinder
    {
        private readonly string namespaceName;
        private readonly string typeName;

        public MvxLanguageBinder(string namespaceName, string typeName)
        {
            this.namespaceName = namespaceName;
            this.typeName = typeName;
        }

        public string GetText(string key)
        {
            return Mvx.IoCProvider.TryResolve<IMvxTextProvider>(out var provider)
                ? provider.GetText(namespaceName, typeName, key)
                : null;
        }
    }
}

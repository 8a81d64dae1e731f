/*
 * Gives system message templates a language binder for "General" and "Common" text, created on
 * first use and then reused.
 */
using MvvmCross.Localization;
using SmartApp.Core;

namespace SmartApp.ViewModel.RemoteLiveAssist.SystemMessageTemplates
{
    public abstract class RemoteChatSessionTemplateBase
    {
        private IMvxLanguageBinder textSource;

        protected IMvxLanguageBinder TextSource =>
            textSource ?? (textSource = new MvxLanguageBinder("General", "Common"));
    }
}

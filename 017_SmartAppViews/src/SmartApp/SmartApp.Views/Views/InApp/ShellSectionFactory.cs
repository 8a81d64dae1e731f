/*
 * Supplies the in-app Xamarin.Forms Shell navigation: Create builds two ShellItems, each holding
 * ShellContent whose DataTemplate creates its view when that page is shown. A static language
 * binder, created lazily on first read, is exposed alongside.
 */
using System.Collections.Generic;
using MvvmCross.Localization;
using SmartApp.Views.Views.InApp.About;
using Xamarin.Forms;

namespace SmartApp.Views.Views.InApp
{
    public class ShellSectionFactory
    {
        private static MvxLanguageBinder _textSource;

        public static IList<ShellItem> Create()
        {
            // The order of this list sets the order in which the two items appear in the shell.
            return new List<ShellItem>{DeviceSection(), SupportSection()};
        }

        private static ShellItem DeviceSection()
        {
            // Both sections are given the same Route value, "inapp".
            var section = new ShellItem(){Route = "inapp", Title = "Locate Device"};

            var content = new ShellContent
            {
                Title = "Locate device",
                Route = "locatedevice",
                ContentTemplate = new DataTemplate(typeof(AboutView))
            };

            section.Items.Add(content);
            return section;
        }

        private static ShellItem SupportSection()
        {
            var section = new ShellItem(){Route = "inapp", Title = "Online support/FAQ"};

            var faq = new ShellContent
            {
                Title = "Online support/FAQ",
                Route = "onlinesupport",
                ContentTemplate = new DataTemplate(typeof(AboutAppView))
            };
            // Uses the same view type as the FAQ page; only the title and route differ.
            var support = new ShellContent
            {
                Title = "Customer support",
                Route = "customersupport",
                ContentTemplate = new DataTemplate(typeof(AboutAppView))
            };
            
            // The order of these adds sets the order of the two pages within the section.
            section.Items.Add(faq);
            section.Items.Add(support);
            return section;
        }

        public static IMvxLanguageBinder TextSource
        {
            get
            {
                // Built on the first read with the "General" and "Common" arguments, then reused
                // on every later read.
                _textSource = _textSource ?? new MvxLanguageBinder("General", "Common");
                return _textSource;
            }
        }
    }
}

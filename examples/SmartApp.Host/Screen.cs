using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Service.Notification;
using SmartApp.Views.Controls;
using Syncfusion.ListView.XForms;
using Syncfusion.SfCarousel.XForms;
using Syncfusion.SfRangeSlider.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Expander;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SmartApp.Host
{
    using Application = Xamarin.Forms.Application;
    using View = Xamarin.Forms.View;

    /// <summary>
    /// Plays the phone's screen: prints what a person sees of the current page (its open popups and a pending alert
    /// too) and does what they do with it. All UI access runs on the main looper, except while an alert waits for its
    /// answer: the looper is then held inside DisplayAlert, and the screen is read from here. After the screen it tells
    /// what the app handed to the phone since, read from the stand-ins' own records.
    /// </summary>
    public static class Screen
    {
        private static readonly Handler MainHandler = new Handler(Looper.MainLooper);
        private static readonly ManualResetEventSlim AlertShown = new ManualResetEventSlim();
        private static readonly SemaphoreSlim AlertAnswered = new SemaphoreSlim(0);
        private static readonly TimeSpan ElementWait = TimeSpan.FromSeconds(60);
        private static volatile Alert pendingAlert;
        private static bool alertAnswer;
        private static bool missing;
        private static bool looking;
        private static StatusBarNotification[] notified = new StatusBarNotification[0];
        private static int started;
        private static string browsed;
        private static IReadOnlyList<string> shared = Share.LastShared;
        private static string copied;

        /// <summary>Page.AnswerAlert: the alert stays up until the user answers it with `alert yes|no`.</summary>
        public static bool WaitForAnswer(Alert alert)
        {
            pendingAlert = alert;
            AlertShown.Set();
            AlertAnswered.Wait();
            return alertAnswer;
        }

        /// <summary>Whether an alert waits for the user's answer.</summary>
        public static bool AlertWaits => pendingAlert != null;

        /// <summary>Runs the function on the main looper and waits for it, or until an alert waits for the user.</summary>
        public static T OnMain<T>(Func<T> function)
        {
            if (pendingAlert != null)
            {
                return function();
            }
            T result = default;
            Exception error = null;
            var done = new ManualResetEventSlim();
            MainHandler.Post(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            });
            WaitHandle.WaitAny(new[] { done.WaitHandle, AlertShown.WaitHandle });
            return error == null ? result : throw error;
        }

        /// <summary>Lets the main looper run what is posted, again after a short delay for async commands.</summary>
        public static void Settle()
        {
            OnMain(() => 0);
            Thread.Sleep(300);
            OnMain(() => 0);
        }

        /// <summary>
        /// Does a user's command; returns what to tell them, or null. A command whose element is not shown yet, or is
        /// disabled, waits for it as a person would, looking again each time the screen has settled, up to a minute; the
        /// screen on which it then finds its element is handed to <paramref name="waited"/> before the command is done.
        /// </summary>
        public static string Do(string command, Action<string> waited = null)
        {
            var said = DoOnce(command);
            for (var until = DateTime.UtcNow + ElementWait; missing && DateTime.UtcNow < until;)
            {
                Settle();
                looking = true;
                said = DoOnce(command);
                looking = false;
                if (!missing)
                {
                    waited?.Invoke(Describe());
                    said = DoOnce(command);
                }
            }
            return said;
        }

        private static string DoOnce(string command)
        {
            missing = false;
            var words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.ElementAtOrDefault(0);
            var rest = words.ElementAtOrDefault(1)?.Trim() ?? string.Empty;
            if (verb == "alert")
            {
                return Answer(rest);
            }
            if (pendingAlert != null)
            {
                return "an alert waits: alert yes|no";
            }
            var (name, value) = (rest.Split(' ', 2)[0], rest.Split(' ', 2).ElementAtOrDefault(1) ?? string.Empty);
            return OnMain(() => verb switch
            {
                "tap" => Tap(rest),
                "type" => Find(name, e => e is Entry) is Entry entry ? Done(() => Typed(entry, value)) : Missing($"no entry {name}"),
                "toggle" => Find(name, e => e is Switch || e is ToggleButton) switch
                {
                    Switch s => Done(() => s.IsToggled = !s.IsToggled),
                    ToggleButton t => Done(t.Tap),
                    _ => Missing($"no switch {name}"),
                },
                "slide" when !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) => "slide <name> <number>",
                "slide" => Find(name, e => e is Slider || e is SfRangeSlider) switch
                {
                    Slider s => Done(() => s.Drag(double.Parse(value, CultureInfo.InvariantCulture))),
                    SfRangeSlider s => Done(() => s.Drag(double.Parse(value, CultureInfo.InvariantCulture))),
                    _ => Missing($"no slider {name}"),
                },
                "hold" => Find(rest, e => e is CarouselImage) is CarouselImage image ? Done(image.LongPress) : Missing($"nothing to hold: {rest}"),
                "scroll" => Find(name, e => e is ScrollEndDetectionWebView) is ScrollEndDetectionWebView web ? Done(() => web.IsBottomReached = true) : Missing($"no web page {name}"),
                "back" => Back(),
                _ => "commands: tap <name or text>, type <name> <text>, toggle <name>, slide <name> <value>, hold <name> (a long press), scroll <name> (to the end), back, alert yes|no, restart, bluetooth on|off, quit",
            });
        }

        /// <summary>The screen as a person sees it, one line an element, indented under what holds it.</summary>
        public static string Describe() => OnMain(() =>
        {
            var text = new StringBuilder();
            var page = CurrentPage();
            if (page == null)
            {
                text.AppendLine("(no page: the app has no Xamarin.Forms Application with a MainPage)");
            }
            else
            {
                text.AppendLine($"page {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"")}");
                foreach (var child in Children(page))
                {
                    Write(text, child, 1);
                }
            }
            if (Flyout().Any())
            {
                text.AppendLine("flyout");
            }
            foreach (var part in Flyout())
            {
                Write(text, part, 1);
            }
            foreach (var popup in SfPopupLayout.OpenPopups)
            {
                text.AppendLine($"popup{Name(popup)}");
                Write(text, popup.PopupView, 1);
            }
            if (pendingAlert is Alert alert)
            {
                text.AppendLine($"alert \"{alert.Title}\": {Short(alert.Message, 200)} [{string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]");
            }
            foreach (var line in Handed())
            {
                text.AppendLine(line);
            }
            return text.ToString();
        });

        /// <summary>
        /// What the app handed to the phone since the last call, one line each, as the stand-ins keep it: notifications
        /// posted, screens of other apps opened (the browser, mail, the PDF reader, the phone's settings), files shared and
        /// text copied.
        /// </summary>
        private static IEnumerable<string> Handed()
        {
            var lines = new List<string>();
            var active = ((NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService)).GetActiveNotifications();
            lines.AddRange(active.Except(notified).Select(n => $"notification \"{n.Notification.Extras.GetString(Notification.ExtraText)}\" ({n.Notification.Number})"));
            notified = active;
            var intents = Context.StartedActivities;
            lines.AddRange(intents.Skip(started).Select(Opened));
            started = intents.Count;
            if (Browser.LastOpened != browsed)
            {
                browsed = Browser.LastOpened;
                lines.Add($"opened {browsed}");
            }
            if (Share.LastShared != shared)
            {
                shared = Share.LastShared;
                lines.Add($"shared {string.Join(", ", shared)}");
            }
            if (Clipboard.Text != copied)
            {
                copied = Clipboard.Text;
                lines.Add($"copied \"{copied}\"");
            }
            return lines;
        }

        /// <summary>A screen opened: what a VIEW intent shows (a file by its file: URI), else the intent's action and data.</summary>
        private static string Opened(Intent intent)
        {
            var uri = intent.Data?.ToString() ?? "";
            uri = uri.StartsWith('/') ? new Uri(uri).AbsoluteUri : uri;
            return intent.Action == "android.intent.action.VIEW" ? $"opened {uri}" : $"opened {intent.Action} {uri}";
        }

        private static string Answer(string answer)
        {
            if (!(pendingAlert is Alert alert))
            {
                return "no alert is shown";
            }
            if (answer != "yes" && answer != "no")
            {
                return "alert yes|no";
            }
            alertAnswer = answer == "yes";
            pendingAlert = null;
            AlertShown.Reset();
            AlertAnswered.Release();
            return null;
        }

        /// <summary>The page shown: the top modal page, else the main page's current one (shell section, navigation stack).</summary>
        private static Page CurrentPage()
        {
            var main = Application.Current?.MainPage;
            var page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (page is Shell || page is NavigationPage)
            {
                page = page is Shell shell ? shell.CurrentPage : ((NavigationPage)page).CurrentPage;
            }
            return page;
        }

        /// <summary>The shell's flyout while it is open: its content and footer.</summary>
        private static IEnumerable<Element> Flyout() => Application.Current?.MainPage is Shell shell && shell.FlyoutIsPresented
            ? new[] { shell.FlyoutContent, shell.FlyoutFooter }.OfType<Element>() : Enumerable.Empty<Element>();

        /// <summary>Where a person can look: the open popups (the last opened first), the open flyout, then the page.</summary>
        private static IEnumerable<Element> Shown() => SfPopupLayout.OpenPopups.Reverse().Select(p => (Element)p.PopupView)
            .Concat(Flyout()).Append(CurrentPage()).Where(e => e != null).SelectMany(Visible);

        private static IEnumerable<Element> Visible(Element element) =>
            IsShown(element) ? new[] { element }.Concat(Children(element).SelectMany(Visible)) : Enumerable.Empty<Element>();

        private static bool IsShown(Element element) => element is VisualElement visual ? visual.IsVisible : element is Cell;

        /// <summary>The children on the screen: a popup's view only while it is open, an expander's content while expanded, a page's title view while its nav bar shows.</summary>
        private static IEnumerable<Element> Children(Element element) => element.LogicalChildren.Where(c => IsShown(c) && !(c is PopupView)
            && !(element is SfExpander expander && !expander.IsExpanded && c == expander.Content)
            && !(element is Page && c == Shell.GetTitleView(element) && !Shell.GetNavBarIsVisible(element)));

        private static void Write(StringBuilder text, Element element, int depth, bool textsShown = false)
        {
            if (!IsShown(element))
            {
                return;
            }
            var line = textsShown && element is Label && element.StyleId == null ? null : Line(element);
            if (line != null)
            {
                text.Append(' ', 2 * depth).AppendLine(line);
                depth++;
            }
            var items = element is ListView || element is SfListView || element is SfCarousel || element is CollectionView;
            foreach (var child in Children(element))
            {
                if (items)
                {
                    var selected = Equals(child.BindingContext, (element as ListView)?.SelectedItem ?? (element as SfListView)?.SelectedItem ?? (element as CollectionView)?.SelectedItem)
                        || element is SfCarousel carousel && carousel.Children.IndexOf(child as View) == carousel.SelectedIndex;
                    text.Append(' ', 2 * depth).AppendLine($"- {Texts(child)}{(selected ? " (selected)" : "")}");
                }
                Write(text, child, items ? depth + 1 : depth, textsShown || items || element is SfButton);
            }
        }

        /// <summary>What the element shows, or null for one that only holds others (a layout without a name).</summary>
        private static string Line(Element element)
        {
            var state = Name(element) + (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "")
                + (element is VisualElement visual && !visual.IsEnabled ? " (disabled)" : "");
            return element switch
            {
                Label label => string.IsNullOrWhiteSpace(label.Text) && state == "" ? null : $"\"{Short(label.Text, 200)}\"{state}",
                TextCell cell => $"\"{cell.Text}\"{state}",
                Button button => $"button \"{button.Text}\"{state}",
                SfButton button => $"button \"{Texts(button)}\"{state}",
                SfRadioButton radio => $"radio \"{radio.Text}\"{state} {(radio.IsChecked == true ? "checked" : "unchecked")}",
                ToggleButton toggle => $"toggle \"{toggle.Text}\"{state} {(toggle.IsChecked == true ? "on" : "off")}",
                Entry entry => $"entry{state} \"{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}\""
                    + (string.IsNullOrEmpty(entry.Text) && entry.Placeholder != null ? $" (placeholder \"{entry.Placeholder}\")" : ""),
                Switch toggle => $"switch{state} {(toggle.IsToggled ? "on" : "off")}",
                Slider slider => $"slider{state} {slider.Value:0.##} ({slider.Minimum:0.##}..{slider.Maximum:0.##})",
                SfRangeSlider slider => $"slider{state} {slider.Value:0.##} ({slider.Minimum:0.##}..{slider.Maximum:0.##})",
                WebView web => $"web{state} " + (web.Source is HtmlWebViewSource html ? $"\"{Short(Regex.Replace(html.Html ?? "", "<[^>]*>", " "), 80)}\"" : (web.Source as UrlWebViewSource)?.Url),
                ListView _ or SfListView _ or CollectionView _ => $"list{state}",
                SfCarousel _ => $"carousel{state}",
                ActivityIndicator busy when busy.IsRunning => $"busy{state}",
                Image image when state != "" => $"image {(image.Source as FileImageSource)?.File}{state}",
                _ => state == "" ? null : element.GetType().Name + state,
            };
        }

        /// <summary>The texts shown in an element that holds them (a list's item, a button's content).</summary>
        private static string Texts(Element element) =>
            Short(string.Join(" | ", Visible(element).Select(e => (e as Label)?.Text ?? (e as TextCell)?.Text).Where(t => !string.IsNullOrWhiteSpace(t))), 100);

        private static string Name(Element element) => string.IsNullOrEmpty(element.StyleId) ? "" : $" [{element.StyleId}]";

        private static string TextOf(Element element) => element switch
        {
            Label label => label.Text,
            Button button => button.Text,
            ToggleButton toggle => toggle.Text,
            TextCell cell => cell.Text,
            Entry entry => entry.Placeholder,
            Image image => (image.Source as FileImageSource)?.File,
            _ => null,
        };

        private static string Short(string text, int length)
        {
            text = Regex.Replace(text ?? "", @"\s+", " ").Trim();
            return text.Length <= length ? text : text.Substring(0, length - 3) + "...";
        }

        /// <summary>The first shown element of the kind with the name, else with the text, else whose text holds it, else of that kind ("entry").</summary>
        private static Element Find(string target, Func<Element, bool> kind)
        {
            var shown = Shown().Where(kind).ToList();
            return shown.FirstOrDefault(e => e.StyleId == target)
                ?? shown.FirstOrDefault(e => string.Equals(TextOf(e), target, StringComparison.OrdinalIgnoreCase))
                ?? shown.FirstOrDefault(e => string.Equals(e.GetType().Name, target, StringComparison.OrdinalIgnoreCase))
                ?? shown.FirstOrDefault(e => TextOf(e)?.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>A tap on what has the name or text (or on item n of a named list or carousel): the nearest thing up the tree that takes taps.</summary>
        private static string Tap(string target)
        {
            var parts = target.Split(' ');
            if (parts.Length == 2 && int.TryParse(parts[1], out var n) && Find(parts[0], e => e is Layout<View> || e is ListView) is Element list)
            {
                var item = Children(list).ElementAtOrDefault(n - 1);
                return item == null ? Missing($"{parts[0]} has no item {n}") : Done(TapOf(item) ?? (() => { }));
            }
            var found = Find(target, e => TapOf(e) != null);
            if (found == null)
            {
                return Missing($"nothing to tap: {target}");
            }
            for (var current = found; current != null; current = current.Parent)
            {
                if (current is VisualElement visual && !visual.IsEnabled)
                {
                    return Missing($"{target}: disabled");
                }
            }
            return Done(TapOf(found));
        }

        private static Action TapOf(Element element)
        {
            for (var current = element; current != null && !(current is Page); current = current.Parent)
            {
                var tap = OwnTap(current) ?? ItemTap(current);
                if (tap != null)
                {
                    return tap;
                }
            }
            return null;
        }

        /// <summary>What a tap on the element itself does: a button's click, a toggle, a tap recognizer.</summary>
        private static Action OwnTap(Element element) => element switch
        {
            Button button => button.SendClicked,
            SfButton button => button.Tap,
            ToggleButton toggle => toggle.Tap,
            View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() =>
                () => view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(r => r.SendTapped(view)),
            _ => null,
        };

        /// <summary>What a tap on a list's or carousel's item does.</summary>
        private static Action ItemTap(Element item)
        {
            switch (item.Parent)
            {
                case ListView list:
                    var rows = list.LogicalChildren.Where(c => !list.IsGroupingEnabled || !(c.BindingContext is System.Collections.IEnumerable) || c.BindingContext is string).ToList();
                    return () => list.NotifyRowTapped(rows.IndexOf(item));
                case SfListView list:
                    return () => list.Tap(item.BindingContext);
                case CollectionView list:
                    return () => list.SelectedItem = item.BindingContext;
                case SfCarousel carousel:
                    return () =>
                    {
                        carousel.SelectedIndex = carousel.Children.IndexOf(item as View);
                        Visible(item).Select(OwnTap).FirstOrDefault(t => t != null)?.Invoke();
                    };
                default:
                    return null;
            }
        }

        private static void Typed(Entry entry, string text)
        {
            entry.Focus();
            entry.Text = text;
            entry.SendCompleted();
            entry.Unfocus();
        }

        /// <summary>Does the action, unless the command only looks whether its element is there yet.</summary>
        private static string Done(Action action)
        {
            if (!looking)
            {
                action();
            }
            return null;
        }

        /// <summary>What to say when the command's element is not shown, or is disabled: the command waits for it.</summary>
        private static string Missing(string said)
        {
            missing = true;
            return said;
        }

        /// <summary>The back button: closes the top popup, else the top modal page or the navigation stack's top, else nothing (the phone's home).</summary>
        private static string Back()
        {
            if (SfPopupLayout.OpenPopups.LastOrDefault() is SfPopupLayout popup)
            {
                popup.Dismiss();
                return null;
            }
            var main = Application.Current?.MainPage;
            if (main?.Navigation.ModalStack.LastOrDefault() is Page modal)
            {
                if (!modal.SendBackButtonPressed())
                {
                    _ = main.Navigation.PopModalAsync();
                }
                return null;
            }
            if (main?.SendBackButtonPressed() == true)
            {
                return null;
            }
            return "back: nothing to go back to (on a phone the app would go to the background)";
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SmartApp.Core;
using SmartApp.Tests.App;
using SmartApp.Tests.Model;
using SmartApp.ViewModel;

namespace SmartApp.Tests.ViewModels
{
    /// <summary>
    /// Plays a view's part for a view model: creates it on the main thread as its view does, sets the navigation
    /// delegates the view sets (AppShell's handlers) and keeps where the view model asked to go: the view named by the
    /// route ("HomeView"), or "back", "modal back", "root". Alerts are kept by title and answered with <see cref="Answer"/>.
    /// </summary>
    internal sealed class ViewPart<T> where T : ViewModelBase
    {
        private ViewPart(T viewModel)
        {
            ViewModel = viewModel;
            // The animate flag is ignored; every kind of route is logged through the ShellUri
            // overload.
            viewModel.NavigationRequested = (uri, animate) => Go(uri);
            viewModel.NavigationToRootRequested = Go;
            viewModel.NavigationRequestedSkipCurrent = Go;
            viewModel.CloseRequested = () => Go("back");
            viewModel.ModalCloseRequested = (animated, broadcast) => Go("modal back");
            viewModel.GoToRootRequested = animated => Go("root");
            // Answer is read at each alert, so set it before the tap that raises one.
            viewModel.DisplayAlert = (title, message, accept, cancel) =>
            {
                Alerts.Add(title);
                return Task.FromResult(Answer);
            };
        }

        public T ViewModel { get; }

        public List<string> Visited { get; } = new List<string>();

        public List<ShellUri> Routes { get; } = new List<ShellUri>();

        public List<string> Alerts { get; } = new List<string>();

        public bool Answer { get; set; } = true;

        /// <summary>
        /// The view model is used right after the call, so this depends on AppTests.OnMainThread
        /// having run create before it returns.
        /// </summary>
        public static ViewPart<T> Show(Func<T> create)
        {
            T viewModel = null;
            AppTests.OnMainThread(() => viewModel = create());
            return new ViewPart<T>(viewModel);
        }

        /// <summary>Runs a command of the view model on the main thread, as a tap does.</summary>
        public void Tap(Func<T, System.Windows.Input.ICommand> command, object parameter = null)
        {
            AppTests.OnMainThread(() => command(ViewModel).Execute(parameter));
        }

        /// <summary>Waits until the view model has asked to go to the view (or "back"...) named.</summary>
        public Task WaitForVisit(string where, int seconds = 20) => LiveModelTests.WaitUntil(() =>
        {
            // Visited is written from the view model's thread while the test thread polls it.
            lock (Visited)
            {
                return Visited.Contains(where);
            }
        }, seconds);

        private Task Go(ShellUri uri)
        {
            Routes.Add(uri);
            // Takes the View value from the route payload, in either quote style;
            // {"View":"HomeView"} gives "HomeView". With no match, an empty name is logged.
            return Go(Regex.Match(uri.Payload, @"['""]View['""]\s*:\s*['""](\w+)['""]").Groups[1].Value);
        }

        private Task Go(string where)
        {
            lock (Visited)
            {
                Visited.Add(where);
            }
            return Task.CompletedTask;
        }
    }
}

/*
 * Presents a page where the user picks one icon for a program. The payload constructor builds the
 * view model from the program id, copies its icon list into selectable items and marks the item
 * whose path matches the current icon path. Tapping an item clears every selection, marks the
 * tapped item and writes its path back to the view model. A toggle command shows or hides tooltips
 * on the scroll view and keeps TooltipVisible in step so bindings update. The view model is
 * initialized each time the page appears.
 */
using MvvmCross.ViewModels;
using SmartApp.ViewModel.InApp;
using SmartApp.Views.Controls;
using SmartApp.Views.Controls.NavigationControl;
using SmartApp.Views.Effects;
using SmartApp.Views.Models;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramPlusIconSelectionView : ViewBase<ProgramPlusIconSelectionViewModel>
    {
        private ICommand closeTooltipCommand;
        private ICommand goToNextViewCommand;
        private ICommand showToolTipCommand;
        private bool toolTipVisible;

        public ProgramPlusIconSelectionView()
        {
        }

        /// <summary>
        /// Items is filled before InitializeComponent and its setter raises no change notification,
        /// so it has to be set here rather than later.
        /// </summary>
        public ProgramPlusIconSelectionView(string payload)
        {
            string programId = GetParameterFromPayload(payload, "ProgramId");
            ViewModel = new ProgramPlusIconSelectionViewModel(programId);

            var iconItems = new List<SelectableItem>();

            for (var i = 0; i < ViewModel.IconItemsCount; i++)
            {
                (string title, string iconPath) = ViewModel.GetIconItem(i);
                iconItems.Add(new SelectableItem(title, iconPath));

                // Index i is the item just added, because exactly one item is added per pass. If
                // several icons share the selected path, each of them starts selected.
                if (iconPath == ViewModel.SelectedIconPath)
                {
                    iconItems[i].Selected = true;
                }
            }

            Items = iconItems;

            InitializeComponent();
            BindingContext = ViewModel;

            // Only on Android is the shell navigation bar hidden for this page.
            if (Device.RuntimePlatform == Device.Android)
            {
                Shell.SetNavBarIsVisible(this, false);
            }
        }

        /// <summary>
        /// Each command is created on first read and cached in its field, so bindings get the same
        /// instance every time.
        /// </summary>
        public ICommand GoToNextViewCommand =>
            goToNextViewCommand ??= new Command(
                () => { ViewModel.GoToNextViewCommand.Execute(this); });

        public ICommand CloseTooltipViewCommand =>
            closeTooltipCommand ??= new Command(HideAllToolTips);

        public bool TooltipVisible
        {
            get => toolTipVisible;
            set
            {
                toolTipVisible = value;
                OnPropertyChanged(nameof(TooltipVisible));
            }
        }

        public List<SelectableItem> Items { get; private set; }

        /// <summary>
        /// Initialize runs after the base handling on every appearance, not just the first.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await ViewModel.Initialize();
        }

        private void HandleItemTapped(object sender, EventArgs e)
        {
            // Any sender that is not a SelectableImage throws an InvalidCastException here.
            var icon = (SelectableImage)sender;

            // Clearing every item first leaves only the tapped item selected.
            foreach (var item in Items)
            {
                item.Selected = false;
            }

            icon.ModelObject.Selected = true;
            ViewModel.SelectedIconPath = icon.ModelObject.IconPath;
        }

        private void ShowAllToolTips()
        {
            // A negative bottom margin equal to BottomSafeAreaHeight moves the button down before
            // the tooltips show.
            TooltipButton.Margin = new Thickness(0, 0, 0, -BottomSafeAreaHeight);
            ToolTipEffect.SetShowToolTip(scrollView, true);
            TooltipVisible = true;
        }

        private void HideAllToolTips()
        {
            ToolTipEffect.SetShowToolTip(scrollView, false);
            TooltipVisible = false;
        }

        public ICommand ShowToolTipCommand =>
            showToolTipCommand ??= new Command(() =>
            {
                // The toggle reads the backing field, so executions alternate: the first shows the
                // tooltips, the next hides them.
                if (toolTipVisible)
                {
                    HideAllToolTips();
                }
                else
                {
                    ShowAllToolTips();
                }
            });
    }
}

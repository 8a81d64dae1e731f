/*
 * Shows a vertical stack of animated banners, at most one per banner type, driven by the bindable
 * BannerData property. Each change of BannerData runs HandleBannerMessage, which either updates or
 * removes the banner already shown for that type, or slides a new one in at the top and may remove
 * it after a delay. Each banner view closes itself through a command bound back to this control.
 * The list of views and the stack's children are changed together, and after an add or removal the
 * activity service is told whether any banner remains, so it can set the status bar's visibility.
 */
using SmartApp.Core.Enumerations;
using SmartApp.Core.Models;
using SmartApp.Core.Services;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Controls.BannerViewGroup
{
    public class BannerGroup : ContentView
    {
        /// <summary>
        /// The change callback ignores oldValue and newValue and reads the current value back
        /// through BannerData.
        /// </summary>
        public static readonly BindableProperty BannerDataProperty =
            BindableProperty.Create("BannerData", typeof(BannerDataModel), typeof(BannerGroup), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
            {
                if (bindable is BannerGroup control)
                {
                    control.HandleBannerMessage(control.BannerData);
                }
            });

        private readonly IApplicationActivityService applicationActivityService;
        private readonly List<BannerView> bannerViewCollection;
        private readonly StackLayout stackLayout;
        /// <summary>
        /// Banners slide in from, and out to, 100 units above their resting place.
        /// </summary>
        private const int Y_OFFSET = 100;
        private const int ANIMATION_PERIOD = 200;
        /// <summary>
        /// Milliseconds a banner stays visible before it is removed automatically.
        /// </summary>
        private const int VISIBILITY_TIME = 3000;

        public BannerGroup()
        {
            applicationActivityService = Mvx.IoCProvider.Resolve<IApplicationActivityService>();
            bannerViewCollection = new List<BannerView>();
            stackLayout = new StackLayout { Spacing = 1 };
            Content = stackLayout;
        }

        public BannerDataModel BannerData
        {
            get => (BannerDataModel)GetValue(BannerDataProperty);
            set => SetValue(BannerDataProperty, value);
        }

        public ICommand CloseBannerViewCommand
        {
            get
            {
                // A new Command is built on each get. The parameter is the banner type's name as
                // text, so "Network" matches the view whose BannerType is Network; a name with no
                // match does nothing.
                return new Command<string>(async (bannerType) =>
                {
                    var bannerViewToRemove = bannerViewCollection.FirstOrDefault(view => view.BannerType.ToString() == bannerType);
                    if (bannerViewToRemove != null)
                    {
                        await RemoveBannerView(bannerViewToRemove);
                    }
                });
            }
        }

        /// <summary>
        /// Being async void, the delays and animations here keep running after the property setter
        /// returns, so updates that arrive close together can overlap.
        /// </summary>
        private async void HandleBannerMessage(BannerDataModel bannerDataModel)
        {
            var exitingBannerView = bannerViewCollection.FirstOrDefault(view => view.BannerType == bannerDataModel.BannerType);
            if (exitingBannerView != null)
            {
                // An App banner that is Cleared or TimedOut is removed at once. Other types first
                // show the new data for 3000 ms and are then removed.
                if (exitingBannerView.BannerType == BannerType.App
                    && (bannerDataModel.BannerState == BannerState.Cleared || bannerDataModel.BannerState == BannerState.TimedOut))
                {
                    // If the app level banner state changed, then remove the app banner view
                    await RemoveBannerView(exitingBannerView);
                }
                else
                {
                    exitingBannerView.BannerData = bannerDataModel;

                    if (bannerDataModel.BannerState == BannerState.Cleared || bannerDataModel.BannerState == BannerState.TimedOut)
                    {
                        await Task.Delay(VISIBILITY_TIME);
                        await RemoveBannerView(exitingBannerView);
                    }
                }
                // A cleared Other banner also dismisses any Network banner, but only when an Other
                // banner was already showing, since this sits in the branch for existing views.
                var networkBannerView = bannerViewCollection.FirstOrDefault(view => view.BannerType == BannerType.Network);
                // If the banner type is other and banner state is Cleared then remove the Network banner view if exists.
                if(bannerDataModel.BannerType == BannerType.Other && bannerDataModel.BannerState == BannerState.Cleared && networkBannerView != null)
                {
                    await RemoveBannerView(networkBannerView);
                }
            }
            else
            {
                var bannerView = new BannerView()
                {
                    BannerData = bannerDataModel,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Opacity = 1,
                    BannerType = bannerDataModel.BannerType,
                    BindingContext = this,
                };
                // With BindingContext set to this control, the view's close command resolves to
                // CloseBannerViewCommand.
                bannerView.SetBinding(BannerView.CloseBannerViewCommandProperty, nameof(CloseBannerViewCommand));
                bannerViewCollection.Add(bannerView);
                // The banner starts 100 units up and fully transparent, then fades and slides into
                // place over 200 ms.
                bannerView.TranslationY = -Y_OFFSET;
                bannerView.Opacity = 0;
                // Inserting at index 0 puts the newest banner at the top of the stack.
                stackLayout.Children.Insert(0, bannerView);
                await Task.WhenAll(bannerView.FadeTo(1, ANIMATION_PERIOD, Easing.Linear),
                    bannerView.TranslateTo(0, 0, ANIMATION_PERIOD, Easing.SinIn)
                );

                if (bannerDataModel.AutoHideBanner)
                {

                    await Task.Delay(VISIBILITY_TIME);
                    await RemoveBannerView(bannerView);
                }
            }

            // The status bar is shown only while at least one banner remains.
            applicationActivityService.ChangeStatusBarVisibility(stackLayout.Children.Count > 0);
        }

        private async Task RemoveBannerView(BannerView bannerView)
        {
            await Task.WhenAll(bannerView.FadeTo(0, ANIMATION_PERIOD, Easing.Linear),
                bannerView.TranslateTo(0, -Y_OFFSET, ANIMATION_PERIOD, Easing.SinIn));
            // The view is removed only after the fade-out ends, so the exit animation stays
            // visible.
            stackLayout.Children.Remove(bannerView);
            bannerViewCollection.Remove(bannerView);
            applicationActivityService.ChangeStatusBarVisibility(stackLayout.Children.Count > 0);
        }
    }
}

/*
 * Starts a remote firmware update for one side. The payload's "side" value is parsed into the Side
 * enum and passed to a new view model, which becomes the binding context. While the page is shown,
 * back navigation is blocked: Android hides the nav bar, and other platforms disable the back
 * button. Tapping the read-more label opens the view model's link.
 */
using System;

using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using SmartApp.Core;
using SmartApp.ViewModel.InApp;
using SmartApp.Views.Views;

namespace SmartApp.Views.Views.InApp;

/// <summary>
/// Upgrade screen upgrade start view.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
[Common.Preserve(AllMembers = true)]
public partial class RFUUpdateStartView : ViewBase<RFUUpdateStartViewModel>
{
    public RFUUpdateStartView()
    {
    }

    public RFUUpdateStartView(string payload) : this()
    {
        // Enum.Parse throws if the text matches no Side name or number, and name matching is
        // case-sensitive.
        Side side = (Side)Enum.Parse(typeof(Side), GetParameterFromPayload(payload, "side"));
        ViewModel = new RFUUpdateStartViewModel(side);

        InitializeComponent();
        BindingContext = ViewModel;
        Shell.SetNavBarIsVisible(this, false);
    }

    protected override void OnAppearing()
    {

        base.OnAppearing();
        if (Device.RuntimePlatform == "Android")
        {
            Shell.SetNavBarIsVisible(this, false);
        }
        else
        {
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
            {
                IsEnabled = false,
                Command = null,
                IconOverride = "empty.png"
            });
        }

        // OnAppearing runs on every return to the page, so without this check each visit would add
        // another recognizer and one tap would open the URL several times.
        if (ReadMoreLink.GestureRecognizers.Count == 0)
        {
            ReadMoreLink.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => await ViewModel.OpenUrlAsync(ViewModel.ReadMoreLinkText))
            });
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the hardware back press, so the page cannot be left that way.
        return true;
    }
}

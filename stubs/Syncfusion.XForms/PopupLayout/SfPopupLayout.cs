// Stand-in for Syncfusion's popup layout (Syncfusion.XForms.PopupLayout.SfPopupLayout): a popup, the root of the app's
// popup screens. Show opens it: Opening is raised first (a handler may cancel), then its PopupView makes its content
// from its ContentTemplate (bound to the popup's binding context); Dismiss, or IsOpen set to false, shuts it and raises
// Closed. Nothing is drawn; the popups open at the moment are listed in OpenPopups, for a host that plays the screens.
using System;
using System.Collections.Generic;
using Syncfusion.XForms.Core;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class SfPopupLayout : Layout<View>
    {
        public static readonly BindableProperty PopupViewProperty = BindableProperty.Create(nameof(PopupView), typeof(PopupView), typeof(SfPopupLayout),
            propertyChanged: (b, o, n) => ItemViews.Replace((SfPopupLayout)b, (View)o, (View)n));
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false,
            propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnIsOpenChanged((bool)n));
        public static readonly BindableProperty StaysOpenProperty = BindableProperty.Create(nameof(StaysOpen), typeof(bool), typeof(SfPopupLayout), false);

        private static readonly List<SfPopupLayout> Opened = new List<SfPopupLayout>();
        private bool cancelling;

        public SfPopupLayout()
        {
            PopupView = new PopupView();
        }

        public event EventHandler<CancelEventArgs> Opening;

        public event EventHandler Closed;

        /// <summary>The popups open now, first opened first.</summary>
        public static IReadOnlyList<SfPopupLayout> OpenPopups => Opened;

        public PopupView PopupView { get => (PopupView)GetValue(PopupViewProperty); set => SetValue(PopupViewProperty, value); }

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public bool StaysOpen { get => (bool)GetValue(StaysOpenProperty); set => SetValue(StaysOpenProperty, value); }

        public void Show(bool isFullScreen = false) => IsOpen = true;

        public void Show(double xPosition, double yPosition) => IsOpen = true;

        public void Dismiss() => IsOpen = false;

        private void OnIsOpenChanged(bool open)
        {
            if (cancelling)
            {
                return;
            }
            if (open)
            {
                var args = new CancelEventArgs();
                Opening?.Invoke(this, args);
                if (args.Cancel)
                {
                    cancelling = true;
                    IsOpen = false;
                    cancelling = false;
                    return;
                }
                PopupView?.MakeContent();
                Opened.Add(this);
            }
            else
            {
                Opened.Remove(this);
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

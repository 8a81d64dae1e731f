/*
 * Base for popup views built on Syncfusion's SfPopupLayout, whose binding context is a view model
 * of type TViewModel. When the popup starts opening, it gives the view model a close callback and
 * raises the view model's property changes as its own, so bindings against the popup see them.
 * When the view model invokes that callback, the popup removes both hooks and dismisses itself on
 * the UI thread. ViewModel must be set before Setup is called or the popup opens.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using SmartApp.Core;
using SmartApp.ViewModel;
using Syncfusion.XForms.Core;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views
{
    public class PopupBase<TViewModel> : SfPopupLayout, IPopupView<TViewModel>, IPopupView where TViewModel : ViewModelBase, new()
    {
        bool hasBottomAreaCompensation;
        int bottomAreaCompensationHeight;
        
        public TViewModel ViewModel
        {
            // Returns null when the binding context is missing or is of another type.
            get => GetValue(BindingContextProperty) as TViewModel;
            set => SetValue(BindingContextProperty, value);
        }        

        public bool HasBottomSafeArea
        {
            get => hasBottomAreaCompensation;
            set
            {
                hasBottomAreaCompensation = value;
                OnPropertyChanged();
            }
        }

        public int BottomSafeAreaHeight
        {
            get => bottomAreaCompensationHeight;
            set
            {
                bottomAreaCompensationHeight = value;
                OnPropertyChanged();
            }
        }




        public PopupBase()
        {

            Opening += HandlePopupOpening;

            // The value left after construction is the last one each branch assigns: 48 on Android
            // and 44 on other platforms.
            if (Device.RuntimePlatform == Device.Android)
            {
                BottomSafeAreaHeight = 24;

                BottomSafeAreaHeight = 48;
            }
            else
            {
                BottomSafeAreaHeight = 20;

                BottomSafeAreaHeight = 44;
            }
        }

        /// <summary>
        /// Delegates to the view model, so ViewModel must already be assigned.
        /// </summary>
        public async Task Setup() => await ViewModel.Setup();
    
        #region IPopupView implementations
        void IPopupView.Show(bool isFullScreeen) => Show(isFullScreeen);
        #endregion

        private void HandlePopupOpening(object sender, Syncfusion.XForms.Core.CancelEventArgs e)
        {
            ViewModel.CloseRequested = HandleCloseRequested;
            ViewModel.PropertyChanged += HandleViewModelPropertyChanged;
        }

        private void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Unhooks what HandlePopupOpening attached, so the popup stops relaying changes and a
        /// reopen does not subscribe twice. Dismiss is marshalled to the main thread when this runs
        /// on a background thread.
        /// </summary>
        private async Task HandleCloseRequested()
        {
            Opening -= HandlePopupOpening;
            ViewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            ViewModel.CloseRequested = null;
            if (Dispatcher.IsInvokeRequired) { Dispatcher.BeginInvokeOnMainThread(Dismiss); } else { Dismiss(); }
            await Task.CompletedTask;
        }
    }
}

/*
 * Shows a popup and rocks the view passed to DisplayPop back and forth while the popup stays open.
 * The closed handler clears the flag that the animation loop polls, so the rocking stops only
 * after the current four-step swing finishes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.InApp.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteDialogBox
    {
        private View viewTriggeringPopUp;
        private bool startCarouselAnimation;

        public DeleteDialogBox()
        {
            InitializeComponent();
        }

        public async Task DisplayPop(View relativeView)
        {
            sfPopupView.Show(false);
            viewTriggeringPopUp = relativeView;
            startCarouselAnimation = true;
            // The returned task completes only once the popup has closed and the loop has exited.
            await AnimateCarouselImage();
        }

        public ICommand CloseCommand 
        {
            get => new Command(() => sfPopupView.IsOpen = false);
        }

        public string ProgramIdToDelete { get; set; }

        private void sfPopupView_Closed(object sender, EventArgs e)
        {
            startCarouselAnimation = false;
        }

        private async Task AnimateCarouselImage()
        {
            // Each rotation step lasts 80 ms, so one full swing takes 320 ms.
            uint timeout = 80;
			while (startCarouselAnimation)
			{
				await viewTriggeringPopUp.RotateTo(5, timeout);
				await viewTriggeringPopUp.RotateTo(0, timeout);
				await viewTriggeringPopUp.RotateTo(-5, timeout);
				await viewTriggeringPopUp.RotateTo(0, timeout);
			}

			// Brings it back 
			viewTriggeringPopUp.TranslationX = 0;
        }
    }
}

/*
 * Shows an image editor page; the view model is created and bound on construction, and an image
 * passed as payload flows through the ImageSource property into the editor control.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartApp.ViewModel.InApp;
using Syncfusion.SfImageEditor.XForms;

namespace SmartApp.Views.Views.InApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageEditorView : ViewBase<ImageEditorViewModel>
    {
        public ImageEditorView()
        {
            ViewModel = new ImageEditorViewModel();
            InitializeComponent();
            BindingContext = ViewModel;
  
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the editor field exists when the
        /// setter calls OpenImageEditor.
        /// </summary>
        public ImageEditorView(object payload) : this()
        {
            // A payload that is not an ImageSource becomes null, which is still passed to the
            // editor.
            ImageSource = payload as ImageSource;
        }
              
        private ImageSource imageSource;

        public ImageSource ImageSource
        {
            get { return imageSource; }
            set 
            { 
                imageSource = value;
                OnPropertyChanged(nameof(ImageSource));
                OpenImageEditor(imageSource);
            }
        }

        private void OpenImageEditor(ImageSource imageSource)
        {
            editor.Source = imageSource;
        }
    }
}

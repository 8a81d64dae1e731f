/*
 * Shows a list of detected rows and lets the user pick one and pair with it through a
 * DetectViewModel that the view creates and uses as its binding context. Tapping a cell records
 * the row in the view model and moves the highlight from the previously tapped cell to this one.
 * PairCommand locks the list, shows the activity indicator and awaits the view model's pairing
 * call. OnDisappear puts the controls back into their idle state and clears the view model.
 */
using System;
using System.Windows.Input;
using SmartApp.ViewModel;
using SmartApp.Views.Controls;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Views.GuidedConnect.SPPair
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPPairScreen : ContentView
    {
        private ICommand pairCommand;
        private bool isPairCommandEnabled;

        public SPPairScreen()
        {
            ViewModel = new DetectViewModel();
            ViewModel.Prepare();
            // InitializeComponent runs after the view model is created and prepared, and
            // BindingContext is assigned only after the XAML controls exist.
            InitializeComponent();

            BindingContext = ViewModel;
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            listView.IsEnabled = true;
            listView.Opacity = 1;
            IsPairCommandEnabled = true;
        }

        public DetectViewModel ViewModel { get; set; }

        private ViewCell LastCell { get; set; }

        public ICommand PairCommand
        {
            get
            {
                // The command is built on first access and then cached, so every later binding
                // gets the same instance, and its can-execute check reads IsPairCommandEnabled.
                return pairCommand ?? (pairCommand = new Command(async () =>
                {
                    // The list is dimmed to half opacity and the spinner is started before the
                    // await; nothing in this command restores them, and OnDisappear is what resets
                    // them.
                    IsPairCommandEnabled = false;
                    listView.IsEnabled = false;
                    listView.Opacity = 0.5;
                    activityIndicator.IsRunning = true;
                    activityIndicator.IsVisible = true;
                    await ViewModel.PairAndConnectToSelectedItem();
                },
                () => 
                {
                    return IsPairCommandEnabled;
                }));

            }
        }

        public bool IsPairCommandEnabled
        {
            get
            { 
                return this.isPairCommandEnabled; 
            }

            set
            { 
                this.isPairCommandEnabled = value; 
                // Raises the change notification so that bindings to this property pick up the new
                // value.
                OnPropertyChanged("IsPairCommandEnabled"); 
            } 
        }

    
        public void OnDisappear()
        {
            pairButton.IsEnabled = true;
            listView.IsEnabled = true;
            listView.Opacity = 1;
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            this.ViewModel.Clear();
        }

        private void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // The item data is cast to DetectedRow, so an item of any other type throws
            // InvalidCastException.
            this.ViewModel.SelectedRow = (DetectedRow) e.ItemData;
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            // The cell template's controls are found by name, and LastCell keeps one highlighted
            // cell at a time.
            var current = (ViewCell)sender;
            if (LastCell != null)
            {
                ((Label)LastCell.FindByName("patientName")).TextColor = Color.FromHex("#FFFFFF");
                ((VisualElement)LastCell.FindByName("cellContainer")).BackgroundColor = Color.FromHex("#60FFFFFF");
                ((VisualElement)LastCell.FindByName("wrapper")).BackgroundColor = Color.FromHex("#000000");
                current.View.BackgroundColor = Color.FromHex("#000000");
            }

            if (current.View != null)
            {
                ((Label)current.FindByName("patientName")).TextColor = Color.FromHex("#000000");
                ((VisualElement)current.FindByName("cellContainer")).BackgroundColor = Color.FromHex("#FFFDC82F");
                ((VisualElement)current.FindByName("wrapper")).BackgroundColor = Color.FromHex("#000000");
                LastCell = current;
            }
        }
    }
}

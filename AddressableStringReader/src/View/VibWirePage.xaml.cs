using AddressableStrings.AddressableStringReader.ViewModel;
using System.Windows.Controls;

namespace AddressableStrings.AddressableStringReader.View
{
    /// <summary>
    /// Interaction logic for VibWirePage.xaml
    /// </summary>
    public partial class VibWirePage : BasePage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VibWirePage"/> class.
        /// </summary>
        public VibWirePage()
        {
            // DataContext is set before InitializeComponent so bindings resolve against this view
            // model when the page is first loaded.
            _viewModel = new VibWireNodeVM();
            this.DataContext = _viewModel;
            this.InitializeComponent();
        }

        public VibWirePage(VibWireNodeVM vuModel)
        {
            _viewModel = vuModel;
            this.DataContext = _viewModel;
            this.InitializeComponent();
            _viewModel.PropertyChanged += VM_PropertyChanged;
            // This is set after subscribing, so VM_PropertyChanged sees the change if the view
            // model raises it.
            _viewModel.OutputIndex = 1;
        }

        /// <summary>
        /// Handles the SelectionChanged event of the SweepCombo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void SweepCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled stops the combo's selection change from bubbling to
            // ancestor SelectionChanged handlers.
            e.Handled = true;
        }
   }
}

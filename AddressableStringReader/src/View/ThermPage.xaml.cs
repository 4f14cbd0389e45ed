using AddressableStrings.AddressableStringReader.ViewModel;

namespace AddressableStrings.AddressableStringReader.View
{
    /// <summary>
    /// Interaction logic for ThermPage.xaml
    /// </summary>
    public partial class ThermPage : BasePage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThermPage"/> class.
        /// </summary>
        public ThermPage()
        {
            _viewModel = new ThermNodeVM();
            this.DataContext = _viewModel;
            this.InitializeComponent();
        }

        public ThermPage(ThermNodeVM vuModel)
        {
            _viewModel = vuModel;
            this.DataContext = _viewModel;
            this.InitializeComponent();
            // Only this constructor subscribes. Pages built with the parameterless constructor
            // never receive VM_PropertyChanged.
            _viewModel.PropertyChanged += VM_PropertyChanged;
        }
   }
}

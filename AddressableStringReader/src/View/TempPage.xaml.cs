using AddressableStrings.AddressableStringReader.ViewModel;

namespace AddressableStrings.AddressableStringReader.View
{
    /// <summary>
    /// Interaction logic for TempPage.xaml
    /// </summary>
    public partial class TempPage : BasePage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TempPage"/> class.
        /// </summary>
        public TempPage()
        {
            _viewModel = new TempNodeVM();
            this.DataContext = _viewModel;
            this.InitializeComponent();
        }

        public TempPage(TempNodeVM vuModel)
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

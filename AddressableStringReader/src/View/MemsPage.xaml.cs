using AddressableStrings.AddressableStringReader.ViewModel;

namespace AddressableStrings.AddressableStringReader.View
{
    /// <summary>
    /// Interaction logic for MemsPage.xaml
    /// </summary>
    public partial class MemsPage : BasePage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemsPage"/> class.
        /// </summary>
        public MemsPage()
        {
            _viewModel = new MemsNodeVM();
            this.DataContext = _viewModel;
            this.InitializeComponent();
        }

        public MemsPage(MemsNodeVM vuModel)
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

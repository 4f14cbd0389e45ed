/*
 * Builds a reading table whose columns are generated at runtime from the sensors selected in the
 * view model. The second constructor stores the model, the temperature unit label and the
 * precision, sets the data context, then calls PopulateNodesList. That method adds fixed Row and
 * Date/Time columns, then for each selected address picks a column set by the node type found
 * through SensorHash. Each sensor's columns bind to StringReadings[idx], where idx is the
 * address's position in SelectedSensors, so that order must match the order of readings in each
 * row. DoScroll brings the newest row into view.
 */
using AddressableStrings.AddressableStringReader.ViewModel;
using AddressableStrings.SensorCore;
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace AddressableStrings.AddressableStringReader.View
{
    /// <summary>
    /// Interaction logic for ListViewPage.xaml
    /// </summary>
    public partial class ListViewPage : BasePage
    {
        /// <summary>
        /// Set only by the second constructor; PopulateNodesList and DoScroll both read it.
        /// </summary>
        private SensorStringVM _myModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewPage"/> class.
        /// </summary>
        public ListViewPage()
        {
            this.InitializeComponent();
        }

        public ListViewPage(SensorStringVM vuModel, int digPrec)
        {
            _myModel = vuModel;
            // The suffix is chosen once here and baked into every temperature header when the
            // columns are built, e.g. "Temperature-5(°C)".
            _tempUnits = vuModel.IsCelsius ? "(°C)" : "(°F)";
            _precDigs = digPrec;
            // Set before InitializeComponent so the elements created from XAML already see the
            // model when they are built.
            this.DataContext = _myModel;
            this.InitializeComponent();
            // listView exists only after InitializeComponent, so it is stored here and not
            // earlier; DoScroll and PopulateNodesList use this stored reference.
            _listView = listView;
            vuModel.PropertyChanged += VM_PropertyChanged;
            // Columns are built once, so SelectedSensors, SensorHash and Nodes must already be
            // filled when the page is constructed.
            PopulateNodesList();
        }

        public override void DoScroll()
        {
            try
            {
                // With no rows, lastIndex is -1 and the indexer throws; the catch logs that
                // instead of letting it escape.
                int lastIndex = _myModel.ReadingRows.Count - 1;
                _listView.ScrollIntoView(_myModel.ReadingRows[lastIndex]);
            }
            catch (Exception ex)
            {
                App.Log.Error("Error while in \"DoScroll\": " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the vibrating wire columns.
        /// </summary>
        /// <param name="addr">The sensor address.</param>
        /// <param name="idx">The reading index.</param>
        /// <param name="myGridView">My grid view.</param>
        private void AddVwColumns(byte addr, int idx, GridView myGridView)
        {
            // FreqUnits picks both the label and the precision, e.g. address 12 gives
            // "Frequency-12" with three decimals or "Digits-12" with one.
            myGridView.Columns.Add(new GridViewColumn()
            {
                DisplayMemberBinding = new CultureAwareBinding() { Path = new System.Windows.PropertyPath($"StringReadings[{idx}].VwOut"), StringFormat = TransportReadWrite.Models.Reading.FreqUnits ? "{0:F3}" : "{0:F1}" },
                Header = $"{(TransportReadWrite.Models.Reading.FreqUnits ? "Frequency" : "Digits")}-{addr}",
                Width = 82
            });

            myGridView.Columns.Add(new GridViewColumn()
            {
                DisplayMemberBinding = new CultureAwareBinding() { Path = new System.Windows.PropertyPath($"StringReadings[{idx}].Degrees"), StringFormat = "{0:F2}" },
                Header = $"Temperature-{addr}{_tempUnits}",
                Width = 112
            });
        }
        /// <summary>
        /// Adds the mems columns.
        /// </summary>
        /// <param name="addr">The sensor address.</param>
        /// <param name="idx">The reading index.</param>
        /// <param name="myGridView">My grid view.</param>
        private void AddMemsColumns(byte addr, int idx, GridView myGridView)
        {
            // Three axis columns in degrees with four decimals, followed by the shared temperature
            // column.
            myGridView.Columns.Add(new GridViewColumn()
            {
                DisplayMemberBinding = new CultureAwareBinding() { Path=new System.Windows.PropertyPath($"StringReadings[{idx}].AAxis"), StringFormat = "{0:F4}" },
                Header = $"Axis A-{addr}(deg)",
                Width = 83
            });
            myGridView.Columns.Add(new GridViewColumn()
            {
                DisplayMemberBinding = new CultureAwareBinding() { Path=new System.Windows.PropertyPath($"StringReadings[{idx}].BAxis"), StringFormat = "{0:F4}" },
                Header = $"Axis B-{addr}(deg)",
                Width = 83
            });
            myGridView.Columns.Add(new GridViewColumn()
            {
                DisplayMemberBinding = new CultureAwareBinding() { Path = new System.Windows.PropertyPath($"StringReadings[{idx}].CAxis"), StringFormat = "{0:F4}" },
                Header = $"Axis C-{addr}(deg)",
                Width = 83
            });

            myGridView.Columns.Add(new GridViewColumn()
            {
                DisplayMemberBinding = new CultureAwareBinding() { Path = new System.Windows.PropertyPath($"StringReadings[{idx}].Degrees"), StringFormat = "{0:F2}" },
                Header = $"Temperature-{addr}{_tempUnits}",
                Width = 112
            });
        }

        /// <summary>
        /// Adds the temperature columns.
        /// </summary>
        /// <param name="addr">The sensor address.</param>
        /// <param name="idx">The reading index.</param>
        /// <param name="myGridView">My grid view.</param>
        private void AddTempColumns(byte addr, int idx, GridView myGridView)
        {
            // Precision is at least one digit: _precDigs 0 gives "{0:F1}" and 3 gives "{0:F3}";
            // the doubled braces in the interpolated string become literal braces.
            int precDigs = Math.Max(1, _precDigs);
            var path = new System.Windows.PropertyPath($"StringReadings[{idx}].Degrees");
            myGridView.Columns.Add(new GridViewColumn()
            {
                DisplayMemberBinding = new CultureAwareBinding() { Path = path, StringFormat = $"{{0:F{precDigs}}}" },
                Header = $"Temperature-{addr}{_tempUnits}",
                Width = 113
            });
        }

        /// <summary>
        /// Adds the thermistor columns.
        /// </summary>
        /// <param name="addr">The sensor address.</param>
        /// <param name="idx">The reading index.</param>
        /// <param name="myGridView">My grid view.</param>
        private void AddThermColumns(byte addr, int idx, GridView myGridView)
        {
            int precDigs = Math.Max(1, _precDigs);
            // Uses a cell template instead of DisplayMemberBinding so the resistance text is
            // right-aligned; it takes the same precision as the temperature column.
            myGridView.Columns.Add(new GridViewColumn()
            {
                Header = $"Resistance-{addr}",
                Width = 80,
                CellTemplate = GetDataTemplate($"StringReadings[{idx}].Ohms", $"{{0:F{precDigs}}}")
            });
            var path = new System.Windows.PropertyPath($"StringReadings[{idx}].Degrees");
            myGridView.Columns.Add(new GridViewColumn()
            {
                DisplayMemberBinding = new CultureAwareBinding() { Path = path, StringFormat = $"{{0:F{precDigs}}}" },
                Header = $"Temperature-{addr}{_tempUnits}",
                Width = 113
            });
        }

        /// <summary>
        /// The template's visual tree is one TextBlock whose Text binds to the path relative to the
        /// row item, so the same template works for every row.
        /// </summary>
        private static System.Windows.DataTemplate GetDataTemplate(string path, string format)
        {
            System.Windows.DataTemplate template = new System.Windows.DataTemplate();
            var textBFact = new System.Windows.FrameworkElementFactory(typeof(TextBlock));

            textBFact.SetValue(TextBlock.TextAlignmentProperty, System.Windows.TextAlignment.Right);
            CultureAwareBinding bind = new CultureAwareBinding() { Path = new System.Windows.PropertyPath(path), StringFormat = format };
            textBFact.SetBinding(TextBlock.TextProperty, bind);

            template.VisualTree = textBFact;
            return template;
        }
        /// <summary>
        /// Shows the current setting of nodes to read.
        /// </summary>
        /// <returns>True if list complete.</returns>
        private bool PopulateNodesList()
        {
            // Now define the view and assign to the ListView
            GridView myGridView = new GridView();
            myGridView.AllowsColumnReorder = false;
            // These two columns use a plain Binding with no format, unlike the sensor columns.
            myGridView.Columns.Add(new GridViewColumn() { DisplayMemberBinding = new System.Windows.Data.Binding("Row"), Header = "Row", Width = 35 });
            myGridView.Columns.Add(new GridViewColumn() { DisplayMemberBinding = new System.Windows.Data.Binding("TimeStamp"), Header = "Date/Time", Width = 120 });

            // Counts positions in SelectedSensors, not added columns.
            int idx = 0;

            foreach (byte address in _myModel.SelectedSensors)
                {

                    // SensorHash maps the address to its index in Nodes, where the node type is
                    // read.
                    int sensorIdx = _myModel.SensorHash[address];
                    // The type string selects the column set: 6150E gives MEMS axes, 3810B
                    // temperature only, 3810A resistance and temperature, 8020-30 vibrating wire;
                    // any other type gets no columns.
                    if (_myModel.Nodes[sensorIdx].NodeType == "6150E")
                    {
                        AddMemsColumns(address, idx, myGridView);
                    }
                    else if (_myModel.Nodes[sensorIdx].NodeType == "3810B")
                    {
                        AddTempColumns(address, idx, myGridView);
                    }
                    else if (_myModel.Nodes[sensorIdx].NodeType == "3810A")
                    {
                        AddThermColumns(address, idx, myGridView);
                    }
                    else if (_myModel.Nodes[sensorIdx].NodeType == "8020-30")
                    {
                        AddVwColumns(address, idx, myGridView);
                    }
                    // Incremented for every address, matched or not, so idx stays equal to the
                    // address's position and the bindings of later sensors still point at their
                    // own readings.
                    ++idx;
                }

            // The view is assigned through the application dispatcher so the change runs on the UI
            // thread; Invoke waits until it is done.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => _listView.View = myGridView));

            // No path returns false; the result only signals that the build finished.
            return true;
        }
    }
}

/*
 * Runs the main window of a serial sensor-string reader: it picks a port, finds sensors, shows a
 * page for the node type found, and records readings and saves them to CSV files. The constructor
 * builds a map from model-number strings to node types and restores the last port, and
 * VM_PropertyChanged then reacts to each change the view model announces. When InitDone turns
 * true, InitContent builds a node view model and page for that type and scans for leftover temp
 * files. All saving goes through SaveDropData, SelectFilePathAndName and SaveDataToFile, and the
 * session's temp file is deleted once its readings are saved or cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;

using AddressableStrings.AddressableStringReader.Help;
using AddressableStrings.AddressableStringReader.Properties;
using AddressableStrings.SensorCore;

using Microsoft.Win32;

using WPFCustomMessageBox;

namespace AddressableStrings.AddressableStringReader.View {
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow {
    #region Private Members
    /// <summary>
    /// Counts baud-rate retries after a search finds no sensors; it is reset to 0 on success or
    /// once it passes BaudRates.Length.
    /// </summary>
    private int _comFailRetry;
    /// <summary>
    /// Index into _viewModel.Nodes that InitContent switches on; it is set from SetCurrentAddress
    /// or from the node view model's DisplayIdx.
    /// </summary>
    private int _nodeIdx;
    #endregion Private Members

    #region Protected Members
    protected SensorStringVM _viewModel;
    /// <summary>
    /// Node view model built by InitContent; its PropertyChanged is hooked only while it is the
    /// current one.
    /// </summary>
    protected ViewModel.BaseNodeVM _nodeModel;
    /// <summary>
    /// Page shown in myContent; it is null while disconnected, and MainWindow_Closing then skips
    /// the save check.
    /// </summary>
    private BasePage _currentPage;

    protected string _fileSavePrompt = "ASR may have previously exited unexpectedly." +
                              " Would you like to save this file?";
    #endregion

    #region Constructors
    public MainWindow() {
      // DataContext is set before InitializeComponent, so the XAML bindings resolve against this
      // view model as the window loads.
      DataContext = _viewModel = new SensorStringVM(BuildModelHash());
      _viewModel.ComNames = SerialPort.GetPortNames();
      // Hooked before PortName is assigned below, so any change notice from that assignment
      // reaches the PortName case, which stores the port and restores the saved baud index.
      _viewModel.PropertyChanged += VM_PropertyChanged;

      // The saved port is taken only if it is still among the ports present now; otherwise
      // PortName is left as it was.
      var lastCom = (string)Settings.Default["LAST_COM"];
      foreach (var pn in _viewModel.ComNames) {
        if (pn == lastCom) {
          _viewModel.PortName = lastCom;
        }
      }
      _viewModel.FindOrDiscon = "Find Sensors";

      InitializeComponent();
      Closing += MainWindow_Closing;
    }

    /// <summary>
    /// Maps each entry of four comma-separated settings to the node-type name that InitContent
    /// switches on. Later lists overwrite earlier ones, so a number listed under both 6150E and
    /// 3810B maps to "3810B".
    /// </summary>
    private Dictionary<string, string> BuildModelHash() {
      var retValue = new Dictionary<string, string>();
      foreach (var node in Settings.Default.VALID_6150E_MNS.Split(',')) {
        retValue[node] = "6150E";
      }
      foreach (var node in Settings.Default.VALID_8020_30_MNS.Split(',')) {
        retValue[node] = "8020-30";
      }
      foreach (var node in Settings.Default.VALID_3810A_MNS.Split(',')) {
        retValue[node] = "3810A";
      }
      foreach (var node in Settings.Default.VALID_3810B_MNS.Split(',')) {
        retValue[node] = "3810B";
      }
      return retValue;
    }
    #endregion Constructors

    #region Protected Methods
    /// <summary>
    /// Used on close: it disconnects and stops the store timer before asking to save, so no new
    /// readings arrive during the dialogs; afterwards it clears the readings and deletes this
    /// session's temp file.
    /// </summary>
    private void CheckForDataToSave(string title) {
      if (_viewModel == null) {
        return;
      }
      _viewModel.Disconnect();
      _viewModel.StopStoreTimer();

      SaveDropData(title, false, true);
      _viewModel.DeleteFile(_viewModel.TempFile);
    }

    /// <summary>
    /// Scans DataPath for leftover "TempData" files from an earlier run and offers to save each.
    /// The matching paths are gathered into one '|'-joined string (no path holds '|') and split
    /// again below.
    /// </summary>
    private void CheckForTempFile() {
      // Name this session's temp file gets unless a non-empty leftover of the same name is kept.
      string tempFileNm = "TempData.txt";
      string[] fileNames = System.IO.Directory.GetFiles(_viewModel.DataPath);
      string tempFilesFound = "";
      _viewModel.TempFile = String.Format("{0}{1}{2}", _viewModel.DataPath,
                                        _viewModel.FolderDelim, tempFileNm);
      foreach (var fName in fileNames) {
        // The match is a substring test on the full path, so timestamped files such as
        // TempData20240101120000.txt are offered as well.
        if (fName.Contains("TempData")) {
          tempFilesFound = tempFilesFound + "|" + fName;
        }
      }
      if (tempFilesFound != "") {
        // Drops the leading separator, so "|a|b" becomes "a|b".
        tempFilesFound = tempFilesFound.Substring(1);
      }
      if (tempFilesFound == "") {
        // No leftovers: the empty temp file is created and no prompts are shown.
        App.Log.Error("Temporary File: " + _viewModel.TempFile);
        System.IO.File.Create(_viewModel.TempFile).Dispose();
        return;
      }
      

      foreach (var fName in tempFilesFound.Split('|')) { //Go through all existing files offering to save
        var fileInfo = new System.IO.FileInfo(fName);

        if (!System.IO.File.Exists(fName) || fileInfo.Length == 0) {//Don't bother if nothing exists
          continue;
        }

        if (MessageBox.Show(_fileSavePrompt, "Temporary data file, \""
                            + fName + "\" found.",
                            MessageBoxButton.YesNo, MessageBoxImage.Question)
                            == MessageBoxResult.Yes) {
          // The suggested name is built from StringType, for example a StringType of X gives
          // "X_data".
          var fileSave = SelectFilePathAndName(_viewModel.StringType + "_data",
                                               "Save Temporary Data");
          if (fileSave == null) {
            MessageBox.Show("Data will not be saved!","File Save Cancelled",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
          }
          else {

            SaveTempFile(fName, fileSave);
          }
          // After a Yes the leftover file is deleted whether it was saved or the dialog was
          // cancelled; only a No keeps it for the next start.
          System.IO.File.Delete(fName);
        }
      }
      // File.Create truncates, so the session always starts with an empty temp file at TempFile;
      // a leftover TempData.txt answered No keeps its readings, and this session takes a new name.
      if (System.IO.File.Exists(_viewModel.TempFile) && new System.IO.FileInfo(_viewModel.TempFile).Length > 0) {
        _viewModel.TempFile = String.Format("{0}{1}TempData{2:yyyyMMddHHmmss}.txt", _viewModel.DataPath,
                                            _viewModel.FolderDelim, DateTime.Now);
      }
      System.IO.File.Create(_viewModel.TempFile).Dispose();
    }

    /// <summary>
    /// Rebuilds the node view model and page for Nodes[_nodeIdx]. The old handler is unhooked
    /// first, so the discarded view model no longer drives NodeModel_PropertyChanged. checkTempFile
    /// is false when only the view is rebuilt, so the temp-file scan runs once per connection.
    /// </summary>
    private void InitContent(bool checkTempFile=true) {
      if (_nodeModel != null) {
        _nodeModel.PropertyChanged -= NodeModel_PropertyChanged;
      }
      _nodeModel = null;

      // The cases are the four type names BuildModelHash produces.
      switch (_viewModel.Nodes[_nodeIdx].NodeType) {
        case "6150E":
          _nodeModel = new ViewModel.MemsNodeVM(_viewModel);
          _currentPage = new MemsPage((ViewModel.MemsNodeVM)_nodeModel);
          break;
        case "8020-30":
          _nodeModel = new ViewModel.VibWireNodeVM(_viewModel);
          _currentPage = new VibWirePage((ViewModel.VibWireNodeVM)_nodeModel);
          break;
        case "3810A":
          _nodeModel = new ViewModel.ThermNodeVM(_viewModel, 2);
          _currentPage = new ThermPage((ViewModel.ThermNodeVM)_nodeModel);
          break;
        case "3810B":
          _nodeModel = new ViewModel.TempNodeVM(_viewModel, 2);
          _currentPage = new TempPage((ViewModel.TempNodeVM)_nodeModel);
          break;
      }
      // The InitDone-false branch of VM_PropertyChanged sets the button back to "Find Sensors".
      _viewModel.FindOrDiscon = "Disconnect";
      myContent.Content = _currentPage;
      _nodeModel.PropertyChanged += NodeModel_PropertyChanged;
      _currentPage.IsVisibleChanged += currentPage_IsVisibleChanged;
      if(checkTempFile) {
        CheckForTempFile();
      }
    }

    /// <summary>
    /// SaveData is always called with grouping on. If the target exists, the user chooses Replace
    /// or Cancel; a cancel returns early and the temp file is kept. After a save the temp file is
    /// deleted, since its readings now live in the chosen file.
    /// </summary>
    private void SaveDataToFile(string fileName) {
      bool groupData = true;

      if (File.Exists(fileName)) {
        if (CustomMessageBox.ShowOKCancel("File, " + fileName + ", exists!",
           "File Exists", "Replace Data", "Cancel Save",
           MessageBoxImage.Question) ==
           MessageBoxResult.Cancel) {
          MessageBox.Show("Data will not be saved!","File Existed",
                              MessageBoxButton.OK, MessageBoxImage.Warning);
          return;
        }
      }
      _viewModel.SaveData(fileName, groupData);
      _viewModel.DeleteFile(_viewModel.TempFile);
    }

    /// <summary>
    /// Shared save path. saveNoAsk skips the Yes/No question and clearData clears the readings
    /// afterwards. Callers: SaveClicked (no ask, keep data), a change of address and closing (ask,
    /// clear). If recording was on, the store timer is paused during the dialogs and restarted with
    /// LastInterval, including on the early return when there are no readings.
    /// </summary>
    private void SaveDropData(string title, bool saveNoAsk = false, bool clearData = true) {
      bool restartRecording = _viewModel.Recording;
      string strInfo= "Would you like to save these readings?";
      if (restartRecording) {
        _viewModel.StopStoreTimer();
      }
      if( _viewModel.Readings == 0 ) {
        if (restartRecording) {
          _viewModel.StartStoreTimer(_viewModel.LastInterval);
        }
        return;
      }
      _viewModel.Status = String.Format("Saving {0} readings...", _viewModel.Readings);
      
      if(saveNoAsk || MessageBox.Show(strInfo, title, MessageBoxButton.YesNo,
                      MessageBoxImage.Question) == MessageBoxResult.Yes) {
        var fileName = SelectFilePathAndName("Document", "Save Data to File");
        if (fileName == null) {
          MessageBox.Show("Data will not be saved!", "File Save Cancelled",
                              MessageBoxButton.OK, MessageBoxImage.Warning);
        } else {
          SaveDataToFile(fileName);
        }
      } 
      // Runs even when the user answered No or cancelled the file dialog, so with clearData the
      // readings are dropped unsaved.
      if (clearData) {
        _viewModel.ClearData();
      }
      if (restartRecording) {
        _viewModel.StartStoreTimer(_viewModel.LastInterval);
      }
    }

    /// <summary>
    /// Copies a leftover temp file to the chosen path; a No on the overwrite question aborts, and
    /// the caller still deletes the leftover afterwards.
    /// </summary>
    private void SaveTempFile(string file, string fileName) {
      if (File.Exists(fileName)
          && MessageBox.Show("File, " + fileName + ", exists!, Overwrite?",
                             "File Exists", MessageBoxButton.YesNo,
                             MessageBoxImage.Question)
          == MessageBoxResult.No) {
        MessageBox.Show("Data will not be saved!","File Existed",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
        return;
      }
      _viewModel.SaveTempData(file, fileName);
    }

    /// <summary>
    /// OverwritePrompt is off because the callers ask about existing files themselves. ShowDialog
    /// returns a bool?, and a cancel gives null here.
    /// </summary>
    private string SelectFilePathAndName(string defaultName, string title) {
      var saveFileDialog = new SaveFileDialog {
        FileName = defaultName,
        DefaultExt = ".csv",
        Filter = "CSV documents (.csv)|*.csv",
        OverwritePrompt = false,
        Title = title
      };
      var result = saveFileDialog.ShowDialog();
      if (result.Value) {
        return saveFileDialog.FileName;
      }
      return null;
    }
    #endregion Protected Methods

    #region Event Handlers
    private void AboutMenuItem_Click(object sender, RoutedEventArgs e) {
      var aboutDlg = new AboutASR();
      aboutDlg.ShowDialog();
    }

    /// <summary>
    /// Acts only before sensors are found; an address text that CheckAddresses accepts is stored as
    /// ADDR_SEARCH. Save followed by Reload is the settings pattern used throughout.
    /// </summary>
    protected void AddressComboBox_KeyUp(object sender, KeyEventArgs e) {
      if (_viewModel.InitDone) {
        return;
      }

      var addressTyped = ((ComboBox)sender).Text;
      if (_viewModel.CheckAddresses(addressTyped)) {
        Settings.Default["ADDR_SEARCH"] = addressTyped;
        Settings.Default.Save();
        Settings.Default.Reload();
      }
    }

    private void ClearClicked(object sender, RoutedEventArgs e) {
      var prompt = String.Format("There are {0} stored readings. Are you sure that you want to clear these?",
                                 _viewModel.Readings);
      // The status is set before the question and stays as it is if the user answers No.
      _viewModel.Status = "Clearing data...";
      if(MessageBox.Show(prompt, "Clearing data", MessageBoxButton.YesNo,
                         MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes) {
        _viewModel.ClearData();
        _viewModel.DeleteFile(_viewModel.TempFile);
      }
    }

    private void ComPortComboBoxOpened(object sender, EventArgs e) {
      // Re-reads the ports each time the list opens, so adapters plugged in since start appear.
      _viewModel.ComNames = SerialPort.GetPortNames();
    }

    /// <summary>
    /// Acts only when a page is hidden. It keeps the old node view model's DropDisplayed and
    /// DisplayIdx, rebuilds the node page through InitContent(false), then applies them to the new
    /// view model.
    /// </summary>
    private void currentPage_IsVisibleChanged(object sender,
                                              DependencyPropertyChangedEventArgs e) {
      var page = (BasePage)sender;
      if(page.Visibility == Visibility.Visible) {
        return;
      }

      var currentDisplay = _nodeModel.DropDisplayed;
      _nodeIdx = _nodeModel.DisplayIdx;
      _currentPage = null;
      // Dispatcher.Invoke runs synchronously, so _nodeModel below already refers to the rebuilt
      // view model.
      Dispatcher.Invoke(new Action( ()=> {
        InitContent(false);        
      }));

      _nodeModel.MultiSensorSelect = _viewModel.SelectedAddress == "ALL";
      _nodeModel.DropDisplayed = currentDisplay;
    }

    private void HelpButton_Click(object sender, RoutedEventArgs e) {
      var helpDialog = new HelpDialog {Owner=this};
      helpDialog.Show();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
      System.Diagnostics.Process.Start(
                    new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
      e.Handled = true;
    }

    private void ListDisplay_Checked(object sender, RoutedEventArgs e) {
      // Shows whatever _currentPage holds, such as the ListViewPage that ListDisplay_MouseDown set
      // up.
      myContent.Content = _currentPage;
    }

    protected void ListDisplay_MouseDown(object sender, MouseButtonEventArgs e) {
      // Compares the type name, so a repeated click does not build a second list page.
      if (_currentPage.GetType().Name == "ListViewPage") {
        return;
      }
      // The visibility handler moves to the list page, so hiding it brings back a rebuilt node
      // page.
      _currentPage.IsVisibleChanged -= currentPage_IsVisibleChanged;
      _currentPage = new ListViewPage(_viewModel, _nodeModel.DigsPrec);
      _currentPage.IsVisibleChanged += currentPage_IsVisibleChanged;      
    }

    private void ListDisplay_Unchecked(object sender, RoutedEventArgs e) {
      // Hiding the page raises IsVisibleChanged, which runs currentPage_IsVisibleChanged.
      _currentPage.Visibility = Visibility.Hidden;
    }

    private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
      if (_viewModel == null || _currentPage == null) {
        return;
      }
      CheckForDataToSave("Save Data");
    }

    /// <summary>
    /// RecIndex 0 enables the Record button, 1 starts timed recording after checking the interval,
    /// and any other value disables the button.
    /// </summary>
    protected void RecModeSelectionChanged(object sender, SelectionChangedEventArgs e) {
      if (_viewModel.RecIndex == 0) {
        _viewModel.RecordBtnEnabled = true;
      } else if (_viewModel.RecIndex == 1) {
        bool error = false;
        int interval = 0;
        try {
          // Seconds are turned into milliseconds. "5" gives 5000 ms. The floor is the larger of
          // 2000 ms and MinReadInterval. With MinReadInterval 2500 the floor is 2500 ms, and the
          // message shows it rounded up to whole seconds, 3.
          interval = checked(int.Parse(_viewModel.SampleInterval) * 1000);
        } catch (Exception ex) when (ex is FormatException || ex is OverflowException) {
          error = true;
        }
        var minReadInterval = Math.Max(2000, _viewModel.MinReadInterval);
        // Text that is not an integer, an overflowing value and a value below the floor all show
        // the same message; recording does not start.
        if (error || interval < minReadInterval) {
          MessageBox.Show(String.Format("Please enter an integer interval value >= to {0}", (minReadInterval + 999)/1000),
                          "Illegal interval!", MessageBoxButton.OK,
                          MessageBoxImage.Hand);
          e.Handled = true;
          return;
        }
        _viewModel.InitiateRecording();
        _viewModel.StartStoreTimer(interval);
        _viewModel.RecordBtnEnabled = false;
      } else {
        _viewModel.RecordBtnEnabled = false;
      }
      e.Handled = true;
    }

    protected void SaveClicked(object sender, RoutedEventArgs e) {
      SaveDropData("Data to save", true, false);
    }
    #endregion Event Handlers

    #region Protected Methods
    private void NodeModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        // Each new reading on the node view model updates the last row in the root view model.
        case "LastRead":
          _viewModel.SetLastRow();
          break;
      }
    }

    /// <summary>
    /// Reacts to each property change of the root view model, storing port, baud index and address
    /// in Settings and switching the content between connected and disconnected.
    /// </summary>
    protected void VM_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      switch(e.PropertyName) {
        case "BaudRateIdx":
          Settings.Default["LAST_BAUD_IDX"] = _viewModel.BaudRateIdx;
          Settings.Default.Save();
          Settings.Default.Reload();

          // A new baud rate checks the saved address range again.
          _viewModel.CheckAddresses((string)Settings.Default["ADDR_SEARCH"]);
          break;
        case "DeltaQ":
          // Marshals the work onto the window's dispatcher before the bound rows are touched.
          Dispatcher.Invoke(new Action(()=> {
            _viewModel.AddLastRow();
          }));
          break;
        case "RecordBtnEnabled":
          Dispatcher.Invoke(new Action(()=> {
             _viewModel.InvalidateRequery();
          }));
          break;
        case "InitDone":
          // Disconnected: reading stops, the page is removed and the button returns to "Find
          // Sensors".
          if (_viewModel.InitDone == false) {
            if (_nodeModel != null) {
              _nodeModel.StopReadTimer();
            }
            Dispatcher.Invoke(new Action(() => {
              myContent.Content = _currentPage = null;
              _viewModel.FindOrDiscon = "Find Sensors";
            }));
            _viewModel.CheckAddresses((string)Settings.Default["ADDR_SEARCH"]);
            break;
          } 
          
          // No sensors answered although an address range is set, so the next baud rate is tried,
          // at most BaudRates.Length times a search.
          if (_viewModel.ViewSensorList == null || _viewModel.ViewSensorList.Count == 0) {
            if (_viewModel.AddressRange != null && _viewModel.AddressRange.Count > 0) {
              // With three baud rates, retries 1 to 3 each call TryNextBaud and the fourth resets
              // the count and stops trying.
              if (++_comFailRetry <= _viewModel.BaudRates.Length) {
                _viewModel.TryNextBaud();
                _viewModel.Status = String.Format("Try again @ {0}", _viewModel.CurrentBaud);
              } else {
                _comFailRetry = 0;
              }
              break;
            }
          }
          _comFailRetry = 0;
          // SetCurrentAddress gives the node index for the last selected address; InitContent then
          // builds the page for that node.
          var lastAddr = (string)Settings.Default["ADDR_SELECTED"];
          _nodeIdx = _viewModel.SetCurrentAddress(lastAddr);
          Dispatcher.Invoke(new Action(() => {
            InitContent();
          }));

          // If the saved address was not found, the entry at _nodeIdx is selected instead.
          if (!_viewModel.ViewSensorList.Contains(lastAddr)) {
            lastAddr = _viewModel.ViewSensorList[_nodeIdx];
          }
          _viewModel.SelectedAddress = lastAddr;
          break;
        case "PortName":
          Settings.Default["LAST_COM"] = _viewModel.PortName;
          Settings.Default.Save();
          Settings.Default.Reload();
          // Before connecting, the saved baud index is restored; while connected, a port change
          // removes the page.
          if (_viewModel.InitDone == false) {
            _viewModel.BaudRateIdx = (int)Settings.Default["LAST_BAUD_IDX"];
          } else {
            myContent.Content = _currentPage = null;
          }
          break;
        case "Recording":
          break;
        case "SelectedAddress":
          var selectedAddress = _viewModel.SelectedAddress;
          // Ignored before sensors are found and when the selection is empty.
          if ((_viewModel.InitDone == false) || String.IsNullOrEmpty(selectedAddress)) {
            break;
          }
          // Readings of the previous sensor are offered for saving and cleared before the switch.
          SaveDropData("Data to save", false, true);
          Settings.Default["ADDR_SELECTED"] = _viewModel.SelectedAddress;
          Settings.Default.Save();
          Settings.Default.Reload();
          _viewModel.AddressChanged();
          // For "ALL" the address falls back to NewSensorAddress, or to SensorList[0] when that is
          // 0. For example, "ALL" with NewSensorAddress 0 and SensorList[0] = 5 gives 5, and a
          // selected "12" gives 12.
          byte defAdr = (_viewModel.NewSensorAddress == 0)
                              ? _viewModel.SensorList[0]
                              : _viewModel.NewSensorAddress;
          _viewModel.NewSensorAddress = byte.Parse((selectedAddress != "ALL")
                                                        ? selectedAddress
                                                        : defAdr.ToString());
          _viewModel.UpdateDropMetaData(_viewModel.NewSensorAddress);
          _nodeModel.MultiSensorSelect = selectedAddress == "ALL";
          _nodeModel.DropDisplayed = _viewModel.NewSensorAddress.ToString();

          break;
      }
    }
    #endregion Protected Methods

  }
}

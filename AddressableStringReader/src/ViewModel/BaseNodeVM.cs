using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using AddressableStrings.SensorCore;
using TransportReadWrite.Models;

namespace AddressableStrings.AddressableStringReader.ViewModel
{
	/// <summary>
	/// View model of a node page: the last reading of the drop displayed, read by a timer through
	/// the string's view model.
	/// </summary>
	public class BaseNodeVM : INotifyPropertyChanged
	{
		/// <summary>
		/// The pause between the end of one read and the start of the next.
		/// </summary>
		private const int ReadPausemS = 1000;

		/// <summary>
		/// One read timer for the program: the node model that starts it takes it over from the one
		/// before, so a replaced page's model stops reading.
		/// </summary>
		private static Timer _readTimer;
		private static readonly object _timerLock = new object();

		private readonly SensorStringVM _myVM;
		private Reading _lastRead;
		private bool _sensorSelected;
		private string _dropDisplayed;
		private bool _multiSensorSelect;
		private int _outputIndex;

		/// <summary>
		/// The index in the string's Nodes of the drop displayed.
		/// </summary>
		protected int _lastIdx;
		protected int _digsPrec = 2;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// A node without a string: it reads nothing.
		/// </summary>
		public BaseNodeVM()
		{ }

		/// <summary>
		/// A node on its own port, shown with digs digits; it has no string to read through, so it
		/// reads nothing.
		/// </summary>
		public BaseNodeVM(string portName, int baud, int digs)
		{
			_digsPrec = digs;
		}

		/// <summary>
		/// A node of the string myVM, read through it once a drop is displayed.
		/// </summary>
		public BaseNodeVM(SensorStringVM myVM)
		{
			_myVM = myVM;
		}

		/// <summary>
		/// The last reading of the drop displayed; null when it did not answer. Raised on every
		/// read, from the timer's thread.
		/// </summary>
		public Reading LastRead
		{
			get { return _lastRead; }
			set { _lastRead = value; RaisePropertyChanged(nameof(LastRead)); }
		}

		/// <summary>
		/// True once a drop is displayed; the timer reads only then.
		/// </summary>
		public bool SensorSelected
		{
			get { return _sensorSelected; }
			set { _sensorSelected = value; RaisePropertyChanged(nameof(SensorSelected)); }
		}

		/// <summary>
		/// The digits after the decimal point of the values shown.
		/// </summary>
		public int DigsPrec
		{
			get { return _digsPrec; }
		}

		/// <summary>
		/// The address (as text) of the drop shown. Setting it selects the drop and starts reading.
		/// </summary>
		public string DropDisplayed
		{
			get { return _dropDisplayed; }
			set
			{
				_dropDisplayed = value;
				byte address;
				int index;
				if (_myVM != null && byte.TryParse(value, out address) && _myVM.SensorHash.TryGetValue(address, out index))
				{
					_lastIdx = index;
				}
				RaisePropertyChanged(nameof(DropDisplayed));
				SensorSelected = true;
				StartReadTimer();
			}
		}

		/// <summary>
		/// The index in the string's Nodes of the drop displayed.
		/// </summary>
		public int DisplayIdx
		{
			get { return _lastIdx; }
		}

		/// <summary>
		/// True reads every drop of the string ("ALL"), false only the drop displayed.
		/// </summary>
		public bool MultiSensorSelect
		{
			get { return _multiSensorSelect; }
			set { _multiSensorSelect = value; RaisePropertyChanged(nameof(MultiSensorSelect)); }
		}

		/// <summary>
		/// The vibrating wire output: 0 digits, 1 frequency in Hz (Reading.FreqUnits).
		/// </summary>
		public int OutputIndex
		{
			get { return _outputIndex; }
			set
			{
				_outputIndex = value;
				Reading.FreqUnits = value == 1;
				RaisePropertyChanged(nameof(OutputIndex));
			}
		}

		/// <summary>
		/// The string's record command (records the last row while recording is manual).
		/// </summary>
		public ICommand RecordCommand
		{
			get { return _myVM == null ? null : _myVM.RecordCommand; }
		}

		/// <summary>
		/// Reads now and then after each pause, on the timer's thread, until StopReadTimer. A timer
		/// another node model started is stopped first.
		/// </summary>
		public void StartReadTimer()
		{
			lock (_timerLock)
			{
				StopReadTimer();
				Timer timer = null;
				timer = new Timer(state => ReadDrops(timer), null, Timeout.Infinite, Timeout.Infinite);
				_readTimer = timer;
				timer.Change(0, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Stops reading; a read under way ends without starting another.
		/// </summary>
		public void StopReadTimer()
		{
			lock (_timerLock)
			{
				if (_readTimer != null)
				{
					_readTimer.Dispose();
					_readTimer = null;
				}
			}
		}

		/// <summary>
		/// Reads the drop displayed, or every drop for ALL, and sets LastRead to the displayed
		/// drop's reading; then arms the timer again unless it was stopped meanwhile.
		/// </summary>
		private void ReadDrops(Timer timer)
		{
			byte displayed;
			if (_myVM != null && SensorSelected && byte.TryParse(DropDisplayed, out displayed))
			{
				Reading shown = null;
				if (MultiSensorSelect)
				{
					foreach (var address in _myVM.SensorList)
					{
						var reading = _myVM.ReadSensor(address);
						if (address == displayed)
						{
							shown = reading;
						}
					}
				}
				else
				{
					shown = _myVM.ReadSensor(displayed);
				}
				lock (_timerLock)
				{
					if (_readTimer != timer)
					{
						return;
					}
				}
				LastRead = shown;
			}
			lock (_timerLock)
			{
				if (_readTimer == timer)
				{
					timer.Change(ReadPausemS, Timeout.Infinite);
				}
			}
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}

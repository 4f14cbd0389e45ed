/*
 * Node view model for ThermReading data, where the digit count goes to the base for a port and
 * into _digsPrec when built from a SensorStringVM.
 */
using AddressableStrings.AddressableStringReader.Properties;
using AddressableStrings.SensorCore;
using TransportReadWrite.Models;
using AddressableStrings.Utils;

namespace AddressableStrings.AddressableStringReader.ViewModel
{
	public class ThermNodeVM : BaseNodeVM
	{
		public ThermNodeVM()
		{ }

		public ThermNodeVM(string portName, int digs):base(portName, 115200, digs)
		{
		}

		public ThermNodeVM(SensorStringVM myVM, int digs) : base(myVM)
		{
			// The first reading is built from default SensorParameters.
			LastRead = new ThermReading(new SensorParameters());
			_digsPrec = digs;
		}
	}
}

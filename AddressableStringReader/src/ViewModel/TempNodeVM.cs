/*
 * Node view model for TempReading data, where the digit count goes to the base for a port and into
 * _digsPrec when built from a SensorStringVM.
 */
using AddressableStrings.AddressableStringReader.Properties;
using AddressableStrings.SensorCore;
using TransportReadWrite.Models;

namespace AddressableStrings.AddressableStringReader.ViewModel
{
	public class TempNodeVM: BaseNodeVM
	{
		public TempNodeVM()
		{ }

		public TempNodeVM(string portName, int digs):base(portName, 115200, digs)
		{
		}

		public TempNodeVM(SensorStringVM myVM, int digs):base(myVM)
		{
			LastRead = new TempReading(0);
			_digsPrec = digs;
		}
	}
}

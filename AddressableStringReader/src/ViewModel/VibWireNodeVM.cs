/*
 * Node view model for VibWireReading data, set up like the MEMS node: the port constructor uses
 * fixed base arguments and leaves the sensor unselected.
 */
using AddressableStrings.AddressableStringReader.Properties;
using AddressableStrings.SensorCore;
using AddressableStrings.SensorCore.Models;
using static System.Windows.Visibility;
using TransportReadWrite.Models;

namespace AddressableStrings.AddressableStringReader.ViewModel
{
	public class VibWireNodeVM: BaseNodeVM
	{
		public VibWireNodeVM()
		{ }

		public VibWireNodeVM(string portName) : base(portName, 115200, 2)
		{
			SensorSelected = false;
			_lastIdx = 101;
		}

		public VibWireNodeVM(SensorStringVM myVM) : base(myVM)
		{
			// Seeds LastRead with a zero reading before any sample is read.
			LastRead = new VibWireReading(0);
		}
	} 
}

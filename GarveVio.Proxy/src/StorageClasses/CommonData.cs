/*
 * Groups five 16-bit data fields in a fixed order. A caller unpacks bytes into them in sequence
 * through CommonDataList, then reads the values through typed properties.
 */
using System.Collections.Generic;
using System.Text;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.StorageClasses
{
    public class CommonData
    {
        private readonly List<IDataField> _data;

        public CommonData()
        {
            // Field initializers run before the constructor body, so the list holds the field
            // objects that already exist. The list order (battery, node temp, sensor temp, signal,
            // last comm) is the order in which bytes are consumed when a caller unpacks through
            // CommonDataList.
            _data = new List<IDataField>() { _batteryVoltage, _nodeTemp, _sensorTemp, 
                _signalStrength, _lastCommSeconds };
        }

        public IEnumerable<IDataField> CommonDataList => _data;

        public ushort BatteryVoltage
        {
            get
            {
                var result = _batteryVoltage.Value;
                // Raw values above 2800 are multiplied by 3.3 and truncated to ushort, so 3000
                // becomes 9900; values of 2800 or less pass through unchanged.
                if (result > 2800) result = (ushort)(result * 3.3);
                return result;
            }
        }

        public ushort NodeTemp => _nodeTemp.Value;

        public ushort SensorTemp => _sensorTemp.Value;

        public ushort SignalStrength => _signalStrength.Value;

        public ushort LastCommSeconds => _lastCommSeconds.Value;

        private readonly UInt16DataField _batteryVoltage = new UInt16DataField(true);
        private readonly UInt16DataField _nodeTemp = new UInt16DataField(true);
        private readonly UInt16DataField _sensorTemp = new UInt16DataField(true);
        private readonly UInt16DataField _signalStrength = new UInt16DataField(true);
        private readonly UInt16DataField _lastCommSeconds = new UInt16DataField(true);

        /// <summary>
        /// Prints four of the values, each on its own line ending in "\n", with the battery value
        /// already scaled.
        /// </summary>
        public override string ToString()
        {
            var output = new StringBuilder();
            output.AppendFormat("Battery:           {0}\n", BatteryVoltage);
            output.AppendFormat("NodeTemp:          {0}\n", NodeTemp);
            output.AppendFormat("SensorTemp:        {0}\n", SensorTemp);
            output.AppendFormat("SignalStrength:    {0}\n", SignalStrength);
            return output.ToString();
        }
    }
}

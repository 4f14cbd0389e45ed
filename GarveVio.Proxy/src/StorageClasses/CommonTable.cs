/*
 * Fetches data from a device on the wireless network through the transport. GetBlock sends a
 * common-data query and returns the block that the response object is filled with, and
 * BatteryVoltage reads one register. Both methods are static, and the constructor does nothing.
 */
using System;

namespace GarveVio.Proxy.StorageClasses
{
    public class CommonTable
    {
        public CommonTable(GarveVio.Proxy.Transport.WirelessNetworkTransport transport, ushort modbusAddress)
        {
        }

        public static CommonData GetBlock(Proxy.Transport.WirelessNetworkTransport transport, ushort modbusAddress)
        {
            // The cast to byte keeps only the low 8 bits of the address, so 300 becomes 44.
            var commonQuery = new GarveVio.Proxy.Messages.CommonDataQuery((byte)modbusAddress);
            var commonResponse = new GarveVio.Proxy.Messages.CommonDataResponse(new CommonData());
            transport.SendAndReceive(commonQuery, commonResponse, 3, 2000);
            // SendAndReceive fills the response object in place, so its Data is read only after
            // the call returns.
            return commonResponse.Data;
        }

        /// <summary>
        /// Battery Voltage in mV
        /// </summary>
        public static UInt16 BatteryVoltage(GarveVio.Proxy.Transport.WirelessNetworkTransport transport, int modbusAddress)
        {
            UInt16 batteryMilliVolts = (UInt16)(transport.ReadSingleRegister((byte)modbusAddress, (ushort)Proxy.Transport.CurrentDataTable.BatteryVoltage, 3, 200));
            return batteryMilliVolts;
        }
    }
}

/*
 * Input-register read query that passes address, start and count to its base.
 */
namespace Modbus {
    public class ReadInputRegistersQuery : ModbusMultiParameterMessageBase {
        public ReadInputRegistersQuery(int slaveAddress, int parameterAddress, int parametersToRead) : base(slaveAddress, parameterAddress, parametersToRead) {
        }
    }
}

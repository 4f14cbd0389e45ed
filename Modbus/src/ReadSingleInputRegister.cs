/*
 * Input-register read fixed to one parameter at the given address.
 */
namespace Modbus {
    public class ReadSingleInputRegister : ModbusMultiParameterMessageBase {
        public ReadSingleInputRegister(int address, int parameterAddress) : base(address, parameterAddress, 1) {
        }
    }
}

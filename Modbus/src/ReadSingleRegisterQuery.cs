/*
 * Register read query fixed at a count of one register.
 */
namespace Modbus {
    public class ReadSingleRegisterQuery : ModbusRtuMessageQueryBase {
        public ReadSingleRegisterQuery(byte address, ushort parameterAddress) : base(address, parameterAddress, 1) {
        }
    }
}

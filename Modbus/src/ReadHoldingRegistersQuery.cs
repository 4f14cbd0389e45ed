/*
 * Query reading registerCount holding registers from a device, starting at parameterAddress.
 */
using ProtocolHelper.DataFieldTypes;

namespace Modbus {
    public class ReadHoldingRegistersQuery : ModbusRtuMessageQueryBase {
        public ReadHoldingRegistersQuery(ushort address, ushort parameterAddress, ushort registerCount) : base((byte)address, parameterAddress, registerCount) {
        }

        /// <summary>
        /// Write-only; overwrites the command byte; the cast throws unless Command holds a byte.
        /// </summary>
        public byte ModbusCommandOverride {
            set {
                ((DataFieldBase<byte>)Command).Value = value;
            }
        }
    }
}

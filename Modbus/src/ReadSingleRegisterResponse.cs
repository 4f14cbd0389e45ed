using ProtocolHelper.DataFieldTypes;

namespace Modbus
{
    /// <summary>
    /// One register read as a signed 16-bit value.
    /// </summary>
    public class ReadSingleRegisterResponse : ModbusRtuMessageResponseBase
    {
        private readonly Int16DataField _register = new Int16DataField(true);

        public ReadSingleRegisterResponse()
        {
            FieldList.Add(_register);
        }

        public short ValueInt16 => _register.Value;
    }
}

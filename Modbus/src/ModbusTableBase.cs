using System.Collections.Generic;
using ProtocolHelper.DataFieldTypes;

namespace Modbus
{
    /// <summary>
    /// A named block of registers of one slave, its fields in register order.
    /// </summary>
    public abstract class ModbusTableBase
    {
        public string Name { get; protected set; }

        public List<IDataField> Data { get; protected set; }

        public byte Address { get; protected set; }
    }
}

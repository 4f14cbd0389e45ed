/*
 * Response to a single-register preset; the constructor adds one 16-bit field to its field list.
 */
using System.Collections.Generic;
using ProtocolHelper.DataFieldTypes;

namespace Modbus {
    public class PresetSingleRegisterResponse : ModbusRtuMessageResponseBase {
        public PresetSingleRegisterResponse()
            : base(new List<IDataField>(2)) {
            FieldList.Add(new UInt16DataField(true));
        }
    }
}

using System;
using System.Collections.Generic;
using ProtocolHelper.DataFieldTypes;

namespace Modbus
{
    /// <summary>
    /// A response's FieldList holds only its payload fields, which subclasses add in their
    /// constructors.
    /// </summary>
    public abstract class ModbusRtuMessageResponseBase : ModbusRtuMessageBase
    {
        protected ModbusRtuMessageResponseBase()
            : this(new List<IDataField>())
        {
        }

        protected ModbusRtuMessageResponseBase(List<IDataField> fieldList)
            : base(fieldList)
        {
        }

        /// <summary>
        /// The first field's value as a number.
        /// </summary>
        public virtual double Value
        {
            get
            {
                var field = FieldList[0];
                return Convert.ToDouble(field.GetType().GetField("Value").GetValue(field));
            }
        }
    }
}

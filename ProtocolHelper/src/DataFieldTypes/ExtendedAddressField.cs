/*
 * Holds a 64-bit address and moves it as four 16-bit words, least significant word first, each
 * word packed by its own UInt16DataField created with true. Value and the four word fields are
 * kept in step: ValueToFields runs before each Pack and FieldsToValue after each UnPack. This way
 * a Value set directly is packed as it stands.
 */
using System;

namespace ProtocolHelper.DataFieldTypes
{
    public class ExtendedAddressField : DataFieldBase<ulong>
    {
        private readonly UInt16DataField _addressMsw = new UInt16DataField(true);
        private readonly UInt16DataField _address2 = new UInt16DataField(true);
        private readonly UInt16DataField _address1 = new UInt16DataField(true);
        private readonly UInt16DataField _addressLsw = new UInt16DataField(true);

        public ExtendedAddressField(ulong value)
        {
            Value = value;
            // convert field to four 16-bit fields
            ValueToFields();
        }

        public override uint Length => 8;

        // value <-> fields conversion

        private void ValueToFields()
        {
            // Splits Value into words: 0x0001000200030004 gives Msw 0x0001, _address2 0x0002,
            // _address1 0x0003 and Lsw 0x0004.
            _addressMsw.Value = (UInt16)((Value & 0xFFFF000000000000) >> 48);
            _address2.Value = (UInt16)((Value & 0x0000FFFF00000000) >> 32);
            _address1.Value = (UInt16)((Value & 0x00000000FFFF0000) >> 16);
            _addressLsw.Value = (UInt16)(Value & 0x000000000000FFFF);
        }

        private void FieldsToValue()
        {
            // Each word is widened to ulong before shifting, so shifts of 32 and 48 keep their
            // bits. The words cover disjoint bit ranges, so adding them equals OR-ing them.
            ulong number = _addressMsw.Value;
            Value = number << 48;
            number = _address2.Value;
            Value += number << 32;
            number = _address1.Value;
            Value += number << 16;
            Value += _addressLsw.Value;
        }


        public override void Pack(Byte[] array, ref uint offset)
        {
            ValueToFields();
            // Word order in the buffer is Lsw, _address1, _address2, Msw, and UnPack reads them in
            // the same order.
            _addressLsw.Pack(array, ref offset);
            _address1.Pack(array, ref offset);
            _address2.Pack(array, ref offset);
            _addressMsw.Pack(array, ref offset);
        }

        public override void UnPack(Byte[] array, ref uint offset)
        {
            _addressLsw.UnPack(array, ref offset);
            _address1.UnPack(array, ref offset);
            _address2.UnPack(array, ref offset);
            _addressMsw.UnPack(array, ref offset);
            FieldsToValue();
        }
   }
}

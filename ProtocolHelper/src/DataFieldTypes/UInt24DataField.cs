/*
 * Unsigned 24-bit field that implements IDataField directly. It keeps its three bytes in wire
 * order inside a byte-array field. The Value getter and setter convert between those bytes and a
 * uint according to BigEndian, while Pack and UnPack copy the raw bytes unchanged. Changing
 * BigEndian after setting Value reinterprets the stored bytes rather than reordering them.
 */
using System;

namespace ProtocolHelper.DataFieldTypes
{
    /// <summary>
    /// 24 bit unsigned integer field
    /// </summary>
    public class UInt24DataField : IDataField
    {
        public UInt24DataField(bool bigEndian)
        {
            BigEndian = bigEndian;
        }

        private readonly ByteArrayDataField _value = new ByteArrayDataField(new byte[3]);

        public uint Length
        {
            get { return _value.Length; }
        }

        public bool BigEndian { get; set; }

        public uint Value
        {
            get
            {
                //MSb | LSb
                //Big endian: value[0]|value[1]|value[2]
                //Little endian: value[2]|value[1]|value[0]
                if (BigEndian)
                {
                    // Bytes 0x12, 0x34, 0x56 read as 0x123456 here.
                    return (uint) (_value.Value[0] << 16) + (uint) (_value.Value[1] << 8) + _value.Value[2];
                }
                // The same bytes in little-endian order read as 0x563412.
                return (uint) (_value.Value[2] << 16) + (uint) (_value.Value[1] << 8) + _value.Value[0];
            }
            set
            {
                //Only take the last 24 bits
                value &= 0xFFFFFF;
                // The middle byte is at index 1 in both orders.
                _value.Value[1] = (byte) (value >> 8);
                if (BigEndian)
                {
                    _value.Value[0] = (byte) (value >> 16);
                    _value.Value[2] = (byte) value;
                }
                else
                {
                    _value.Value[2] = (byte) (value >> 16);
                    _value.Value[0] = (byte) value;
                }
            }
        }

        public void Pack(byte[] array, ref uint offset)
        {
            // Copies the stored bytes as they are. The byte order was already applied when Value
            // was set.
            _value.Value.CopyTo(array, offset);
            offset += (uint) _value.Value.Length;
        }

        public void UnPack(byte[] array, ref uint offset)
        {
            // Buffer.BlockCopy throws if fewer than three bytes remain after offset.
            Buffer.BlockCopy(array, (int) offset, _value.Value, 0, _value.Value.Length);
            offset += _value.Length;   
        }
    }
}

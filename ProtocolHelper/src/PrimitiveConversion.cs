/*
 * Packs the public fields of a struct that carry BitfieldLengthAttribute into one integer. Each
 * field takes the number of bits its attribute gives, laid out from bit 0 upward in the order
 * reflection returns the fields.
 */
using System;
using System.Reflection;

namespace ProtocolHelper
{
    /// <summary>
    /// Bit width for one field; at most one may be applied per field, and fields without it are
    /// skipped.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class BitfieldLengthAttribute : Attribute
    {
        private readonly uint _length;
        public BitfieldLengthAttribute(uint length)
        {
            this._length = length;
        }

        public uint Length { get { return _length; } }
    }

    public static class PrimitiveConversion
    {
        public static long ToLong<T>(T t) where T : struct
        {
            long union = 0;
            int shift = 0;

            foreach (FieldInfo field in t.GetType().GetFields())
            {
                object[] attrs = field.GetCustomAttributes(typeof(BitfieldLengthAttribute), false);
                if (attrs.Length == 1)
                {
                    // Builds a mask of the low width bits, so width 3 gives 0b111 and larger
                    // values are truncated to fit.
                    uint width = ((BitfieldLengthAttribute)attrs[0]).Length;
                    long mask = 0;
                    for (int i = 0; i < width; i++)
                        mask |= (long)1 << i;

                    // Unboxing to UInt32 requires the field to be declared uint, or
                    // InvalidCastException is thrown. With field A (width 3, value 5) followed by
                    // B (width 4, value 9), the result is 5 | 9 << 3 = 77.
                    union |= ((UInt32)field.GetValue(t) & mask) << shift;
                    shift += (int)width;
                }
            }

            return union;
        }

        public static UInt16 ToShort<T>(T t) where T : struct
        {
            UInt16 union = 0;
            int shift = 0;

            foreach (FieldInfo field in t.GetType().GetFields())
            {
                object[] attrs = field.GetCustomAttributes(typeof(BitfieldLengthAttribute), false);
                if (attrs.Length == 1)
                {
                    UInt16 width = (UInt16)(((BitfieldLengthAttribute)attrs[0]).Length);
                    UInt16 mask = 0;
                    for (int i = 0; i < width; i++)
                        mask |= (UInt16)(1 << i);

                    // Uses the same layout in 16 bits. The fields must be declared ushort, and
                    // bits shifted past bit 15 are dropped by the cast.
                    union |= (ushort)(((UInt16)(field.GetValue(t)) & mask) << shift);
                    shift += width;
                }
            }

            return union;
        }
    }
}

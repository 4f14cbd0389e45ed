/*
 * Signed 16-bit field stored in either byte order, with an optional linear scale and offset
 * applied only when ScaledValue is read.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public class Int16DataField : DataFieldBase<short>
    {
        public Int16DataField(bool bigEndian)
        {
            BigEndian = bigEndian;
        }

        public Int16DataField(bool bigEndian, double scaleFactor)
            : this(bigEndian)
        {
            _scaleFactor = scaleFactor;
        }

        public Int16DataField(bool bigEndian, double scaleFactor, double offset)
            : this(bigEndian, scaleFactor)
        {
            _offset = offset;
        }

        /// <summary>
        /// Returns Value * scale + offset. A scale of 0 means unscaled, and the offset is then
        /// skipped as well. For example, Value 250 with scale 0.1 and offset -40 gives -15.
        /// </summary>
        public double ScaledValue
        {
            get
            {
                double scaledValue = Value;
                if (_scaleFactor != 0.0)
                {
                    scaledValue *= _scaleFactor;
                    if (_offset != 0.0)
                    {
                        scaledValue += _offset;
                    }
                }
                return scaledValue;
            }
        }

        public override uint Length
        {
            get { return 2; }
        }

        private readonly double _scaleFactor;
        private readonly double _offset;

        public override void Pack(byte[] array, ref uint offset)
        {
            if (BigEndian)
            {
                // For a short, >> is an arithmetic shift, and the byte cast keeps only the low
                // eight bits, so -200 (0xFF38) is written as 0xFF, 0x38.
                array[offset++] = (byte)(Value >> 8);
                array[offset++] = (byte)(Value & 0xFF);
            }
            else
            {
                array[offset++] = (byte)(Value & 0xFF);
                array[offset++] = (byte)(Value >> 8);
            }
        }

        public override void UnPack(byte[] array, ref uint offset)
        {
            if (BigEndian)
            {
                // The shift yields an int, and the short cast turns 0xFF00 into -256. Adding the
                // low byte 0x38 then gives -200.
                Value = (short)(array[offset++] << 8);
                Value += array[offset++];
            }
            else
            {
                // The low byte goes in first as 0 to 255. The shifted high byte then supplies the
                // sign.
                Value = array[offset++];
                Value += (short)(array[offset++] << 8);
            }
        }
    }
}

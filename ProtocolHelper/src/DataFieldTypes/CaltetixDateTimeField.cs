/*
 * Packs and unpacks a DateTime as six bytes in the order minute, second, day, hour, year minus
 * 2000, month. UnPack reads them into a temporary buffer, rebuilds the date from those bytes, and
 * falls back to DateTime.MinValue when the bytes do not form a valid date. Both methods advance
 * the caller's offset by six.
 */
using System;

namespace ProtocolHelper.DataFieldTypes
{
    public class CaltetixDateTimeField : DataFieldBase<DateTime>
    {
        public CaltetixDateTimeField(DateTime time)
        {
            Value = time;
        }

        public CaltetixDateTimeField()
        {
        }

        #region Public Properties

        public override uint Length
        {
            get
            {
                return 6;
            }
        }

        #endregion Public Properties

        #region Public Methods

        public override void UnPack(byte[] array, ref uint offset)
        {
            // The bounds check runs before offset moves, so a short array leaves offset unchanged.
            // Pack has no such check.
            if (array.Length < (offset + 6)) throw new ArgumentOutOfRangeException("offset");
            var packet = new byte[6];

            // Copies bytes to the buffer and moves offset past the field as it goes.
            for (var i = 0; i < Length; i++) packet[i] = array[offset++];

            try
            {
                //the year is the sum of the byte representation plus 2000, since there is no
                //way to represent a year in 8bits as the raw bytes 
                Value = new DateTime(packet[4] + 2000, packet[5], packet[2],
                    packet[3], packet[0], packet[1]);
            }
            catch (Exception)
            {
                //Invalid date, report minimum
                Value = DateTime.MinValue;
            }
        }

        public override void Pack(byte[] array, ref uint offset)
        {
            array[offset++] = (byte)Value.Minute;
            array[offset++] = (byte)Value.Second;
            array[offset++] = (byte)Value.Day;
            array[offset++] = (byte)Value.Hour;
            // For example, 2023 is written as 23. A year below 2000 or above 2255 wraps in the
            // byte cast, so unpacking it gives a different year.
            array[offset++] = (byte)(Value.Year - 2000);
            array[offset++] = (byte)Value.Month;
        }

        #endregion Public Methods
    }
}

/*
 * Carries a TimeSpan interval as four bytes: total minutes, seconds, a spare byte, and a fourth
 * byte. The constructor splits the interval into hours, minutes and seconds held in one-byte
 * sub-fields. Pack and UnPack work only on those sub-fields and the spare byte.
 */
using System;

namespace ProtocolHelper.DataFieldTypes
{
    public class ScanRateSensorTypeField : DataFieldBase<TimeSpan>
    {
        public ScanRateSensorTypeField(TimeSpan interval)
        {
            Value = interval;
            // Only the Hours, Minutes and Seconds components are kept, so days are not packed. For
            // example, 1 day and 5 minutes keeps just 5 minutes.
            _seconds.Value = (byte)interval.Seconds;
            _minutes.Value = (byte)interval.Minutes;
            _hours.Value = (byte)interval.Hours;
        }

        #region Public Properties

        public override uint Length
        {
            get
            {
                return 4;
            }
        }

        public byte Hours { get { return _hours.Value; } }

        public byte Minutes { get { return _minutes.Value; } }

        public byte Seconds { get { return _seconds.Value; } }

        #endregion Public Properties

        #region Public Methods

        public override void Pack(byte[] array, ref uint offset)
        {
            // Hours fold into the minute count, so 1 hour 30 minutes packs as 90. More than 255
            // total minutes wraps in the byte cast.
            array[offset++] = (byte)(_minutes.Value + (_hours.Value * 60));
            array[offset++] = _seconds.Value;
            // The spare byte is written back as last unpacked, or 0 if it was never set.
            array[offset++] = _spare.Value;
            // The fourth byte is written as zero.
            array[offset++] = 0;
        }

        public override void UnPack(byte[] array, ref uint offset)
        {
            // These reads fill the sub-fields in wire order, so Hours, Minutes and Seconds report
            // the unpacked bytes. UnPack does not assign Value.
            _minutes.Value = array[offset++];
            _seconds.Value = array[offset++];
            _spare.Value = array[offset++];
            _hours.Value = array[offset++];
        }

        #endregion Public Methods

        #region Private Fields

        /// <summary>
        /// One-byte holders whose Value is read and written by the properties, Pack and UnPack.
        /// </summary>
        private readonly ByteDataField _hours = new ByteDataField();
        private readonly ByteDataField _minutes = new ByteDataField();
        private readonly ByteDataField _seconds = new ByteDataField();
        private readonly ByteDataField _spare = new ByteDataField();

        #endregion Private Fields
    }
}

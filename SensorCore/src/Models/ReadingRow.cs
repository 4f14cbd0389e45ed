using System;
using System.Collections.Generic;
using TransportReadWrite.Models;

namespace AddressableStrings.SensorCore.Models
{
    /// <summary>
    /// One recorded row: a reading of each selected sensor, in SelectedSensors order (null for a
    /// sensor that did not answer).
    /// </summary>
    public class ReadingRow
    {
        public ReadingRow(int row, DateTime timeStamp, List<Reading> stringReadings)
        {
            Row = row;
            TimeStamp = timeStamp;
            StringReadings = stringReadings;
        }

        /// <summary>
        /// 1 for the first recorded row.
        /// </summary>
        public int Row { get; }

        /// <summary>
        /// When the readings were taken.
        /// </summary>
        public DateTime TimeStamp { get; }

        public List<Reading> StringReadings { get; }
    }
}

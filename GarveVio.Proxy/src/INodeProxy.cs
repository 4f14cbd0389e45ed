using GarveVio.Proxy.StorageClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarveVio.Proxy
{
    /// <summary>
    /// Unknown is the value to use when the mode cannot be read from the device.
    /// </summary>
    public enum OperationalMode
    {
        Deploy,
        Normal,
        Unknown
    }

    public interface INodeProxy
    {
        /// <summary>
        /// Gets or sets a value indicating whether this logger will perform readings.
        /// </summary>
        bool AirplaneMode { get; set;}

        /// <summary>
        /// Gets the serial number of the Logger
        /// </summary>
        UInt32 SerialNumber { get;}

        /// <summary>
        /// Gets the firmware version of the Logger
        /// </summary>
        string Version { get;}

        /// <summary>
        /// Gets or sets the interval at which the logger is taking readings
        /// </summary>
        UInt32 ScanIntervalMinutes { get; set;}

        /// <summary>
        /// Gets the number of datasets stored on this unit
        /// </summary>
        /// <returns>the number of datasets stored on this unit</returns>
        UInt32 ArrayNumber();

        ///<summary>gets the number of the first array</summary>
        ///<returns>the number of the first array</returns>
        UInt32 FirstArrayNumberAvailable();

        /// <summary>
        /// Gets the time of the Node
        /// </summary>
        /// <returns>the time in a UTC DateTime</returns>
        DateTime GetNodeTimeUtc();

       
        /// <summary>
        /// Sets the clocks in the GarveVio network to network time.
        /// </summary>
        void SetNetworkTime(string timezoneId);

        /// <summary>
        /// Resets the Data Array counter. 
        /// </summary>
        /// <returns>true for successful reset, false otherwise</returns>
        bool ResetMemory();
        /// <summary>
        /// Gets data from the Logger
        /// </summary>
        /// <param name="arrayCount">Array count.</param>
        /// <param name="startArrayNumber">Start array number.</param>
        /// <returns>a list of sensor datasets</returns>
        List<PartialRawData> GetPartialRawDatas(UInt32 arrayCount, UInt32 startArrayNumber);

        /// <summary>
        /// Gets data from the Logger
        /// </summary>
        /// <param name="arrayCount">Array count.</param>
        /// <param name="startTime">startTime in UTC</param>
        /// <returns>a list of sensor datasets</returns>
        List<PartialRawData> GetPartialRawDatas(UInt32 arrayCount, DateTime startTime);

        /// <summary>
        /// Gets the error count.
        /// </summary>
        /// <value>The error count.</value>
        UInt16 ErrorCount { get; }

        /// <summary>
        /// Gets a list of errors that this node might have experienced.
        /// </summary>
        /// <returns>a list of Node Errors</returns>
        List<INodeError> GetErrors();

        /// <summary>
        /// Clears the errors from the node.
        /// </summary>
        /// <returns>true for successful clear</returns>
        bool ClearErrors();

        /// <summary>
        /// Connect to this Node
        /// </summary>
        /// <returns>true if connected, false otherwise</returns>
        bool Connect();

        /// <summary>
        /// Disconnect from this Node
        /// </summary>
        /// <returns>true if disconnected successfully, false otherwise</returns>
        bool Disconnect();

        /// <summary>
        /// Gets the number of datasets for one array
        /// </summary>
        /// <returns>the number of datasets for an array</returns>
        /// <param name="startArray">layer into the array</param>
        UInt32 ArrayCountByNumber(UInt32 startArray);

        ///<summary>converts from a date to the number of arrays recorded since that date</summary>
        ///<returns>the number of arrays since that date</returns>
        ///<param name="startDate">a utc date & time</param>
        UInt32 ArrayCountByDate(DateTime startDate);
    }
}

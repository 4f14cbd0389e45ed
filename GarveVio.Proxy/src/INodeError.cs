using System;

namespace GarveVio.Proxy
{
    /// <summary>
    /// Each entry is one error record, capturing the logger's battery voltage and board temperature
    /// at the moment the error occurred.
    /// </summary>
    public interface INodeError
    {
        /// <summary>
        /// Gets or sets the serial number of the logger generating the error
        /// </summary>
        UInt32 SerialNumber {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the time on the logger of the error
        /// </summary>
        DateTime Time {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the error code for the error
        /// </summary>
        UInt16 ErrorCode {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the loggers battery voltage at the time the error occured
        /// </summary>
        UInt16 BatteryVoltage {
            get;
            set;
        }
            

        /// <summary>
        /// Gets or sets the loggers on board temperature at the time the error occured
        /// </summary>
        Int16 NodeTemp {
            get;
            set;
        }
    }
}

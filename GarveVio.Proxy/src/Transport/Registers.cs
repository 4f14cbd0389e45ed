using System;
using System.Linq;

namespace GarveVio.Proxy.Transport
{
    /// <summary>
    /// The Extended registers exclusive to EnviroNode
    /// </summary>
    public enum CurrentDataTable : UInt16
    {
        //  For Deploy Versions, These Register are held in Deploy mode
        FirstRegister = 0x0E77,
        /// <summary>
        /// FirstRegister and BatteryVoltage share the value 0x0E77, so reading the block from
        /// FirstRegister begins with the battery voltage.
        /// </summary>
        BatteryVoltage = 0x0E77,  //  ADC Reading of the battery voltages, Millivolts when refreshed
        NodeTemp = 0x0E78,        //  ADC Reading of the temperature in C when refreshed
        SensorTemp = 0x0E79,      //  System Temperature of the control housing electronics
        VwCounts = 0X0E7A,        //  Current Numeric output of the  Vibrating Wire Sensor
        /// <summary>
        /// Bit 7 marks a fresh value, so mask with 0x7F to get the signal strength and test 0x80
        /// before trusting it.
        /// </summary>
        SignalStrength = 0x0E7B,  //  Contains Signal Strength in bits 0- 6 periodically (Bit7 set to 1), Shadow address 0x603 AT9
        Seconds = 0x0E7C,         //  Contains, periodically, the number of seconds within the current calibration cycle (Bit7 set to 1)
    }
    
    /// <summary>
    /// This enum is UInt64 because FirstDataArray and LastDataArray lie above 0xFFFF. From 0x040000
    /// to 0x10BFFFF the range covers 0x1080000 registers.
    /// </summary>
    public enum ExtRegister : UInt64
    {
        /// <summary>
        /// The value 0x0E7D comes right after the last CurrentDataTable register, 0x0E7C, so the
        /// two blocks are contiguous.
        /// </summary>
        FirstRegister = 0x0E7D,
        FirstNodeInfo = 0x0E7D,    
        FirstErrorArray = 0x3600,
        FirstDataArray = 0x040000,
        LastDataArray = 0x10BFFFF,   
    }

    /// <summary>
    /// The Holding registers exclusive to EnviroNode
    /// </summary>
    public enum GlobalRegister : UInt16
    {
        /// <summary>
        /// FirstRegister and FirmwareVersionMajor share the value 0x0E00, the start of this block,
        /// which runs to 0x0E17.
        /// </summary>
        FirstRegister = 0x0E00,
        FirmwareVersionMajor = 0x0E00,
        FirmwareVersionMinor = 0x0E01,
        FirmwareVersionBug = 0x0E02,
        /// <summary>
        /// The LSW and MSW pairs hold the low and high 16-bit halves of a 32-bit value, computed as
        /// value = MSW &lt;&lt; 16 | LSW.
        /// </summary>
        CrystalFrequencyLSW = 0x0E03,
        CrystalFrequnecyMSW = 0x0E04,
        FirstOrderCoefLsw = 0x0E05,
        FirstOrderCoefMsw = 0x0E06,
        Sslottime = 0x0E07,
        Nslottime = 0x0E08,
        Config = 0x0E09,   //  System Configuration Register, See register description
        AlarmMinutes = 0x0E0A,  
        Minutes = 0x0E0B,
        Command = 0x0E0C,
        RadioChannel = 0x0E0D,
        RTCCal = 0x0E0E,
        SerialNumberLSW = 0x0E0F,
        SerialNumberMSW = 0x0E10,
        ModbusTimeout = 0x0E11,
        ScanRateTemp = 0x0E12,  // Scan Rate if TempConfig = 0 for autorange on the 1100 Degs/Second range, else Scan Rate
        /// <summary>
        /// The value is in seconds, so the default of -3600 means one hour behind UTC.
        /// </summary>
        TzOffset = 0x0E13,  // The Time zone offset in seconds that we are in.   Default -3600
        /// <summary>
        /// The date and time are split across three consecutive registers and should be read
        /// together, so the fields do not come from different moments.
        /// </summary>
        DateTimeSm = 0x0E14,
        DateTimeHd = 0x0E15,
        DateTimeMy = 0x0E16,
        /// <summary>
        /// Writing Page changes which parameter set the factor registers refer to, so set it before
        /// reading or writing those registers.
        /// </summary>
        Page = 0x0E17,  //  Parameter page to work on.  Used so different factors can be loaded for different types of measurements. 
    }

    public enum MetaRegister : UInt16
    {
        /// <summary>
        /// The meta block runs from 0x0E18 to 0x0E37, directly after GlobalRegister.Page at 0x0E17.
        /// </summary>
        FirstRegister = 0x0E18,
        MetaDataIndex = 0x0E18,  
        DataReadLsw = 0x0E19,
        DataReadMsw = 0x0E1A,
        DataWriteLsw = 0x0E1B,
        DataWriteMsw = 0x0E1C,
        DataStartAddressLsw = 0x0E1D,
        DataStartAddressMsw = 0x0E1E,
        DataArrayCountLsw = 0x0E1F,
        DataArrayCountMsw = 0x0E20,
        ErrorWriteAddress = 0x0E21,
        ErrorReadAddress = 0x0E22,
        ErrorCodeCount = 0x0E23,  
        BootCount = 0x0E24,  
        MetaDataWrites = 0x0E25, 
        ScanRateMinutes = 0x0E26,   // Tells how often the node is taking readings in Normal Mode
        ModbusReadLsw = 0x0E27,
        ModbusReadMsw = 0x0E28, 
        ModbusWriteLsw = 0x0E29, 
        ModbusWriteMsw = 0x0E2A, 
        BoostHigh = 0x0E2B,
        BoostLow = 0x0E2C, 
        PowerWarningLevel = 0x0E2D, 
        IndicateTime = 0x0E2E,  
        DeployTimeout = 0x0E2F, // Normal Timeout period when not using 5 minute deployment timeout in minutes
        DeployOffTime = 0x0E30, // Normal OFF time in minutes set this this node is suspected of using too much power
        /// <summary>
        /// Entering this mode on battery failure needs both DeployOnTime and DeployOffTime to be
        /// non-zero.
        /// </summary>
        DeployOnTime = 0x0E31, // LastNormal ON time.  If non-zero, and DeployOff time is non-zero goes into mode upon batteryFailure
        NormalOffTime = 0x0E32, 
        NormalOnTime = 0x0E33,
        Spare4 = 0x0E34,
        Eor01 = 0x0E35,
        Eor23 = 0x0E36,
        Eor45 = 0x0E37,
    }

    /// <summary>
    /// The Extended registers exclusive to EnviroNode
    /// </summary>
    public enum NetInfoRegister : UInt16
    {
        /// <summary>
        /// The 64-bit ids are stored as four 16-bit words, so 01, 23, 45 and 67 are the byte pairs
        /// from lowest to highest.
        /// </summary>
        FirstRegister = 0x0E38,
        Spare = 0x0E38,
        PanID = 0x0E39,
        PanCoId01 = 0x0E3A,
        PanCoId23 = 0x0E3B,
        PanCoId45 = 0x0E3C,
        PanCoId67 = 0x0E3D,
        NodeId01 = 0x0E3E,
        NodeId23 = 0x0E3F,
        NodeId45 = 0x0E40,
        NodeId67 = 0x0E41,
        NodeCount = 0x0E42,
        Debug = 0x0E43,
        RxCount = 0x0E44,
        TxCount = 0x0E45,
        ApiStatus = 0x0E46,
        /// <summary>
        /// There are sixteen AT slots, each three registers wide, holding a name word followed by
        /// the low and high words. Slot n starts at 0x0E47 + 3n, so AT15 starts at 0x0E74 and the
        /// block ends at 0x0E76.
        /// </summary>
        AT0Name = 0x0E47,
        AT0LSW = 0x0E48,
        AT0MSW = 0x0e49,           
        AT1Name = 0x0E4A,
        AT1LSW = 0x0E4B,
        AT1MSW = 0x0e4C,
        AT2Name = 0x0E4D,
        AT2LSW = 0x0E4E,
        AT2MSW = 0x0e4F,
        AT3Name = 0x0E50,
        AT3LSW = 0x0E51,
        AT3MSW = 0x0e52,
        AT4Name = 0x0E53,
        AT4LSW = 0x0E54,
        AT4MSW = 0x0e55,
        AT5Name = 0x0E56,
        AT5LSW = 0x0E57,
        AT5MSW = 0x0e58,
        AT6Name = 0x0E59,
        AT6LSW = 0x0E5A,
        AT6MSW = 0x0e5B,
        AT7Name = 0x0E5C,
        AT7LSW = 0x0E5D,
        AT7MSW = 0x0e5E,
        AT8Name = 0x0E5F,
        AT8LSW = 0x0E60,
        AT8MSW = 0x0e61,
        AT9Name = 0x0E62,
        AT9LSW = 0x0E63,
        AT9MSW = 0x0e64,
        AT10Name = 0x0E65,
        AT10LSW = 0x0E66,
        AT10MSW = 0x0e67,
        AT11Name = 0x0E68,
        AT11LSW = 0x0E69,
        AT11MSW = 0x0e6A,
        AT12Name = 0x0E6B,
        AT12LSW = 0x0E6C,
        AT12MSW = 0x0e6D,
        AT13Name = 0x0E6E,
        AT13LSW = 0x0E6F,
        AT13MSW = 0x0e70,
        AT14Name = 0x0E71,
        AT14LSW = 0x0E72,
        AT14MSW = 0x0e73,
        AT15Name = 0x0E74,
        AT15LSW = 0x0E75,
        AT15MSW = 0x0E76,
    }

    /// <summary>
    /// The registers that we can read and write on a Node
    /// </summary>
    public enum Register : UInt64
    {
        // Baud Rate 9 or 10
        BaudRate = 0x0000,
        // Time of day in UTC Seconds past 1 Jan 1970 uint64, timezone info header
        DateTime = 0x0001,
        /// <summary>
        /// The DateTime value spans addresses 1 to 3, so BytePage comes next at 4.
        /// </summary>
        BytePage = 0x0004,            
        // Current communication channel number for this network       
        Channel = 0x0005,
        // How often, in Minutes, the External Transceiver will request information.
        // Normally in the Normal Mode of operation, every 5 minutes.  0 to disable logging  
        BeaconInterval = 0x0006,
        // The starting location of arrays
        DataHead = 0x0007,
        // The Ending Location of the arrays
        DataTail = 0x0009,
        // Address of next error 
        ErrorAddress = 0x000B,
        /// Number of data sets available
        DataArrayCount = 0x000D,
        // the address of the data to be offloaded
        DataStartAddress = 0x000F,
        // total number of errors
        ErrorCodeCount = 0x0011,
        // Flags for activity on the Node
        ActivityStatus = 0x0015,
        // Firmware information, 8 bytes, Major, Minor, Version, Save, Version rev
        FirmwareVersion = 0x0016,
        // Node Identification - 8byte XBee address last 4 bytes is our RFID Serial number
        NodeId = 0x0019,
        // number of nodes in the network from the master's perspective
        NodeCount = 0x001D,
        // Debug mode information 
        Debug = 0x001E,

        /// <summary>
        /// These are UInt64 members, so FirstErrorArray at 0x3F000 does not fit in the 16-bit
        /// register range used by the other enums.
        /// </summary>
        FirstNodeInfo = 0x0020,
        FirstErrorArray = 0x3F000,
    }
}

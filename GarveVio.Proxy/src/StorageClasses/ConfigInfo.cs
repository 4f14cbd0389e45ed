/*
 * Holds a device's configuration word as flags, exposed through abstract properties whose bit
 * layout each subclass defines. ConfigInfoFactory chooses the subclass from the firmware version
 * and passes it the raw ushort. PrintAsBinary gives subclasses a readable form of a word.
 */
using System.Linq;
using System.Text;

namespace GarveVio.Proxy.StorageClasses
{
    public abstract class ConfigInfo
    {
        public enum FirmwareNodeType { UNUSED, SINGLE, MUX, AVW, MEMS, ATS };

        public abstract bool IsNetSuper
        {
            get;
            set;
        }

        public abstract bool Boost
        {
            get;
            set;
        }

        public abstract bool Test
        {
            get;
            set;
        }

        public abstract bool Modbus
        {
            get;
            set;
        }

        public abstract bool OffScan
        {
            get;
            set;
        }

        public abstract bool AuxBat
        {
            get;
            set;
        }

        public abstract uint DebugLevel { get; set; }

        public abstract uint LPMExitCode { get; set; }

        public abstract bool Mux { get; set; }

        public abstract bool Hz900 { get; set; }

        public abstract ushort Value { get; set; }

        public abstract FirmwareNodeType GetFirmwareNodeType();

        public static ConfigInfo ConfigInfoFactory(uint firmwareVersion, ushort value)
        {
            // The version bands do not overlap: 523 gives ConfigInfoOriginal, 524 to 767 give
            // ConfigInfo524, and 768 (0x0300) or more give ConfigInfo768.
            if (firmwareVersion < 524)
            {
                return new ConfigInfoOriginal(value);
            }
            else if (firmwareVersion >= 524 && firmwareVersion < 0x0300)
            {
                return new ConfigInfo524(value);
            }
            else
            {
                return new ConfigInfo768(value);
            }
        }

        /// <summary>
        /// Writes bits 15 down to 0, with a bar before bit 7 and at both ends, so 0x0102 gives
        /// "|00000001|00000010|".
        /// </summary>
        protected string PrintAsBinary(ushort value)
        {
            StringBuilder message = new StringBuilder("|");
            for (int bit = 15; bit >= 0; bit--)
            {
                if (bit == 7)
                {
                    message.Append("|");
                }
                // Masking one bit and testing for nonzero gives 1 or 0 for each position.
                message.Append(((uint)(value & (1 << bit)) > 0) ? "1" : "0");
            }
            message.Append("|");
            return message.ToString();
        }
    }
}

namespace GarveVio.Proxy.StorageClasses
{
    /// <summary>
    /// The configuration word of firmware before version 524. Bits, from bit 0: net supervisor,
    /// boost, test, Modbus, off scan, auxiliary battery, debug level (2 bits), LPM exit code
    /// (3 bits), multiplexer. Bits 12 to 15 are unused here.
    /// </summary>
    public class ConfigInfoOriginal : ConfigInfo
    {
        public ConfigInfoOriginal(ushort value)
        {
            Value = value;
        }

        public override ushort Value { get; set; }

        /// <summary>
        /// Reads width bits from bit position first.
        /// </summary>
        protected uint GetBits(int first, int width)
        {
            return (uint)(Value >> first) & ((1u << width) - 1);
        }

        /// <summary>
        /// Writes the low width bits of bits at bit position first, keeping the other bits.
        /// </summary>
        protected void SetBits(int first, int width, uint bits)
        {
            uint mask = ((1u << width) - 1) << first;
            Value = (ushort)((Value & ~mask) | ((bits << first) & mask));
        }

        public override bool IsNetSuper { get => GetBits(0, 1) != 0; set => SetBits(0, 1, value ? 1u : 0u); }

        public override bool Boost { get => GetBits(1, 1) != 0; set => SetBits(1, 1, value ? 1u : 0u); }

        public override bool Test { get => GetBits(2, 1) != 0; set => SetBits(2, 1, value ? 1u : 0u); }

        public override bool Modbus { get => GetBits(3, 1) != 0; set => SetBits(3, 1, value ? 1u : 0u); }

        public override bool OffScan { get => GetBits(4, 1) != 0; set => SetBits(4, 1, value ? 1u : 0u); }

        public override bool AuxBat { get => GetBits(5, 1) != 0; set => SetBits(5, 1, value ? 1u : 0u); }

        public override uint DebugLevel { get => GetBits(6, 2); set => SetBits(6, 2, value); }

        public override uint LPMExitCode { get => GetBits(8, 3); set => SetBits(8, 3, value); }

        public override bool Mux { get => GetBits(11, 1) != 0; set => SetBits(11, 1, value ? 1u : 0u); }

        /// <summary>
        /// This firmware has only the 2.4 GHz radio: always false, and setting it changes nothing.
        /// </summary>
        public override bool Hz900 { get => false; set { } }

        public override FirmwareNodeType GetFirmwareNodeType()
        {
            return Mux ? FirmwareNodeType.MUX : FirmwareNodeType.SINGLE;
        }

        public override string ToString()
        {
            return PrintAsBinary(Value);
        }
    }
}

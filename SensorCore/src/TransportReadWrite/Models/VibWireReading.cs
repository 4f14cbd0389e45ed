namespace TransportReadWrite.Models
{
    /// <summary>
    /// An 8020-30 vibrating wire reading: the wire's frequency.
    /// </summary>
    public class VibWireReading : Reading
    {
        public VibWireReading(byte address) : base(address)
        {
        }

        /// <summary>
        /// The frequency in Hz.
        /// </summary>
        public double Hz { get; set; }

        /// <summary>
        /// The frequency in Hz when FreqUnits is true, otherwise digits: Hz² / 1000.
        /// </summary>
        public double VwOut => FreqUnits ? Hz : Hz * Hz / 1000;

        internal override string[] Heads(string units)
        {
            return new[] { $"{(FreqUnits ? "Frequency" : "Digits")}-{Address}", $"Temperature-{Address}{units}" };
        }

        internal override string[] Columns()
        {
            return new[] { Format(VwOut, FreqUnits ? "F3" : "F1"), Format(Degrees, "F2") };
        }
    }
}

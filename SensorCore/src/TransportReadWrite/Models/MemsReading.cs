/*
 * Holds one tilt sensor's reading, the three axis values plus the inherited temperature, and lays
 * it out as four CSV heads and four matching cells.
 */
namespace TransportReadWrite.Models
{
    /// <summary>
    /// A 6150E MEMS tilt reading: the three axes in degrees.
    /// </summary>
    public class MemsReading : Reading
    {
        public MemsReading(byte address) : base(address)
        {
        }

        public double AAxis { get; set; }

        public double BAxis { get; set; }

        public double CAxis { get; set; }

        internal override string[] Heads(string units)
        {
            return new[] { $"Axis A-{Address}(deg)", $"Axis B-{Address}(deg)", $"Axis C-{Address}(deg)", $"Temperature-{Address}{units}" };
        }

        internal override string[] Columns()
        {
            // Axes keep four decimals; temperature goes through Degrees, so it follows the Celsius
            // switch.
            return new[] { Format(AAxis, "F4"), Format(BAxis, "F4"), Format(CAxis, "F4"), Format(Degrees, "F2") };
        }
    }
}

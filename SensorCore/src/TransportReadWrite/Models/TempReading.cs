/*
 * Holds a temperature-only reading and lays it out as one CSV head and one matching cell.
 */
namespace TransportReadWrite.Models
{
    /// <summary>
    /// A 3810B temperature reading.
    /// </summary>
    public class TempReading : Reading
    {
        public TempReading(byte address) : base(address)
        {
        }

        internal override string[] Heads(string units)
        {
            return new[] { $"Temperature-{Address}{units}" };
        }

        internal override string[] Columns()
        {
            // Degrees gives °F when Celsius is false.
            return new[] { Format(Degrees, "F2") };
        }
    }
}

using System.Globalization;

namespace TransportReadWrite.Models
{
    /// <summary>
    /// One measurement of one sensor on the string. Every sensor reports a temperature, measured
    /// in °C and shown in the unit Celsius chooses.
    /// </summary>
    public abstract class Reading
    {
        protected Reading(byte address)
        {
            Address = address;
        }

        /// <summary>
        /// True shows vibrating wire output as frequency in Hz, false as digits (Hz² / 1000).
        /// </summary>
        public static bool FreqUnits { get; set; } = true;

        /// <summary>
        /// True shows temperatures in °C, false in °F.
        /// </summary>
        public static bool Celsius { get; set; } = true;

        /// <summary>
        /// The sensor's Modbus address.
        /// </summary>
        public byte Address { get; set; }

        /// <summary>
        /// The temperature in °C.
        /// </summary>
        public virtual double TempC { get; set; }

        /// <summary>
        /// The temperature in °C, or in °F when Celsius is false.
        /// </summary>
        public double Degrees => Celsius ? TempC : TempC * 9 / 5 + 32;

        /// <summary>
        /// The heads of the reading's columns, as the list view heads them; units is the
        /// temperature unit, "(°C)" or "(°F)".
        /// </summary>
        internal abstract string[] Heads(string units);

        /// <summary>
        /// The values of the reading's columns, formatted for a CSV line.
        /// </summary>
        internal abstract string[] Columns();

        protected static string Format(double value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}

using System;
using AddressableStrings.Utils;

namespace TransportReadWrite.Models
{
    /// <summary>
    /// A 3810A thermistor reading: the resistance, and the temperature it stands for by the
    /// Steinhart–Hart equation with the sensor's coefficients.
    /// </summary>
    public class ThermReading : Reading
    {
        private readonly SensorParameters _parameters;

        public ThermReading(SensorParameters parameters) : base(0)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// The resistance in ohms.
        /// </summary>
        public double Ohms { get; set; }

        /// <summary>
        /// The temperature in °C from Ohms: 1 / T = A + B ln R + C (ln R)³, T in kelvin.
        /// </summary>
        public override double TempC
        {
            get
            {
                var lnR = Math.Log(Ohms);
                return 1 / (_parameters.A + _parameters.B * lnR + _parameters.C * lnR * lnR * lnR) - 273.15;
            }
        }

        internal override string[] Heads(string units)
        {
            return new[] { $"Resistance-{Address}", $"Temperature-{Address}{units}" };
        }

        internal override string[] Columns()
        {
            return new[] { Format(Ohms, "F2"), Format(Degrees, "F2") };
        }
    }
}

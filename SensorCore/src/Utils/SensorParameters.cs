namespace AddressableStrings.Utils
{
    /// <summary>
    /// Steinhart–Hart coefficients of a thermistor: 1 / T = A + B ln R + C (ln R)³, T in kelvin and
    /// R in ohms. The defaults are those of the 3810A's thermistor.
    /// </summary>
    public class SensorParameters
    {
        public double A { get; } = 1.128706256E-3;

        public double B { get; } = 2.342327483E-4;

        public double C { get; } = 0.8707279757E-7;
    }
}

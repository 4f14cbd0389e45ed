namespace AddressableStrings.SensorCore.Models
{
    /// <summary>
    /// A sensor found on the string.
    /// </summary>
    public class SensorNode
    {
        public SensorNode(byte address, string modelNumber, string nodeType)
        {
            Address = address;
            ModelNumber = modelNumber;
            NodeType = nodeType;
        }

        public byte Address { get; }

        /// <summary>
        /// The model number the sensor reported.
        /// </summary>
        public string ModelNumber { get; }

        /// <summary>
        /// The sensor type the model number maps to: 6150E, 8020-30, 3810A or 3810B.
        /// </summary>
        public string NodeType { get; }
    }
}

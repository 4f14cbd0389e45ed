namespace ProtocolHelper.DataFieldTypes
{
    /// <summary>
    /// The numeric values are byte positions counted from the least significant byte.
    /// FloatOrderField and LongDataField depend on this.
    /// </summary>
    public enum ByteOrder
    {
        A=3,
        B=2,
        C=1,
        D=0
    };

    /// <summary>
    /// These byte order convinations are observed in modbus
    /// keep in mind that at this time it's not a complete list.
    /// I have not found a list that express all possibilities
    /// </summary>
    public enum Int32ByteOrder
    {
        /// <summary>
        /// The names list the wire order, e.g. CDAB sends the lower 16-bit word first and the upper
        /// word second.
        /// </summary>
        ABCD = 0,
        DCBA = 1,
        BADC = 2,
        CDAB = 3
    };
}

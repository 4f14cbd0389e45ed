namespace Modbus
{
    using System.Collections.Generic;

    /// <summary>
    /// Maps protocol exception codes to readable names; code 9 has no entry, so a lookup for it
    /// fails.
    /// </summary>
    public static class ErrorCodes
    {
        public static readonly Dictionary<byte, string> ErrorLookup = new Dictionary<byte, string>
        {
            {1, "ILLEGAL_FUNCTION"},
            {2, "ILLEGAL_ADDRESS"},
            {3, "ILLEGAL_DATA"},
            {4, "SERVER_FAILURE"},
            {5, "ACKNOWLEDGE"},
            {6, "BUSY"},
            {7, "NEGATIVE_ACKNOWLEDGE"},
            {8, "PARITY_ERROR"},
            {10, "GATEWAY_UNAVAIL"},
            {11, "TARGET_NO_RESPONSE"},
        };
    }
}

/*
 * Error codes for the JSON-RPC calls: the first five are the standard JSON-RPC 2.0 codes, and the
 * rest are server-defined.
 */
namespace GarveVio.Proxy.ApiClasses
{
    public enum WebErrors
    {
        PARSE_ERROR = -32700,
        INVALID_REQUEST = -32600,
        INVALID_METHOD = -32601,
        INVALID_PARAMS = -32602,
        INTERNAL_ERROR = -32603,
        TIMEOUT = -32001,
        AUTHENTICATION = -32002,
        INVALID_IDENTIFIER = -32003,
        INVALID_FORMAT = -32004
    }
}

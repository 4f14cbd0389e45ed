/*
 * Holds the fields shared by data readings; with opt-in serialization, Newtonsoft writes only
 * Code, the one marked JsonProperty.
 */
using System;
using Newtonsoft.Json;

namespace GarveVio.Proxy.StorageClasses
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GarveVioDataReadingBase
    {
        [JsonProperty]
        public byte Code;
        public byte Index;
        public UInt32 SerialNumber;
        public DateTime SampleTime;
        public UInt16 Version;
        public UInt16 ArrayNumber;
    }
}

/*
 * Models one page of partial data for an address and formats it for debugging: each packet's
 * Base64 value is decoded and printed as hex next to its timestamp.
 */
using GarveVio.Proxy.ApiClasses;
using ProtocolHelper;
using System;
using System.Collections.Generic;
using System.Text;

namespace GarveVio.Proxy.ApiClasses.GetPartialData
{
    public class Result
    {
        public int page { get; set; }
        public int pageSize { get; set; }
        public int format { get; set; }
        public int totalPages { get; set; }
        public string address { get; set; }
        public List<PartialPacket> partialPackets { get; set; }

        /// <summary>
        /// Throws if partialPackets is null or a value is not valid Base64; an empty list yields
        /// only the header line.
        /// </summary>
        public override string ToString()
        {
            StringBuilder fmtpkt = new StringBuilder(address + " data=" + Environment.NewLine);
            foreach(PartialPacket p in partialPackets)
            {
                byte[] data = Convert.FromBase64String(p.value);
                fmtpkt.AppendLine(String.Format("@{0} val= {1}", p.timestamp, DebugHelper.ByteArrayToHexString(data)));
            }
            return fmtpkt.ToString();
        }
    }

    public class PartialPacket
    {
        public DateTime timestamp { get; set; }
        public string value { get; set; }
    }
}

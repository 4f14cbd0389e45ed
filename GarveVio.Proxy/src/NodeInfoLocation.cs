/*
 * Identifies one node record by its Index; RegisterAddress is FirstNodeInfo plus Index times
 * NodeInfo.RegisterCount, truncated to 16 bits.
 */
using System;
using GarveVio.Proxy.StorageClasses;
using GarveVio.Proxy.Transport;

namespace GarveVio.Proxy
{
    public class NodeInfoLocation
    {
        public uint Address;
        public ushort Index;

        public NodeInfoLocation(ushort index)
        {
            Index = index;
        }

        public ushort RegisterAddress => (ushort)( ((int)ExtRegister.FirstNodeInfo ) +  (Index * NodeInfo.RegisterCount)   );
    }
}

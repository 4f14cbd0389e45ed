using System;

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

        /// <summary>
        /// Records are 20 registers apart, starting at 3709, so index 2 is at 3749.
        /// </summary>
        public ushort RegisterAddress => (ushort)( (3709 ) +  (Index * 20)   );
    }
}

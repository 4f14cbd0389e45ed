namespace GarveVio.Proxy
{
    /// <summary>
    /// A 32-bit flash address seen through the page register: the page is the high 16 bits, the
    /// register offset within the page the low 16 bits.
    /// </summary>
    public class MemoryAddress
    {
        public MemoryAddress(uint address)
        {
            Address = address;
        }

        public uint Address { get; set; }

        public ushort Page => (ushort)(Address >> 16);

        public ushort Offset => (ushort)(Address & 0xFFFF);
    }
}

using System.IO;

namespace GarveVio.Proxy
{
    /// <summary>
    /// One flash data file of a supervisor dump, named {serial}_{startArray}.bin: the 32-byte data
    /// arrays from array number startArray on, from its first byte.
    /// </summary>
    public class FlashProxyFile
    {
        public FlashProxyFile(FileInfo info)
        {
            Info = info;
            StartArray = uint.Parse(Path.GetFileNameWithoutExtension(info.Name).Split('_')[1]);
        }

        public FileInfo Info { get; }

        public uint StartArray { get; }

        /// <summary>
        /// The number of the last array in the file.
        /// </summary>
        public uint EndArray => StartArray + ArrayCount() - 1;

        public uint ArrayCount()
        {
            return (uint)(Info.Length / DataCommon.DataByteWidth);
        }
    }
}

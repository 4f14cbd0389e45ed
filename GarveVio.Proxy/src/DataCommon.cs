using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Agent.Core.Logging;
using GarveVio.Proxy.StorageClasses;

namespace GarveVio.Proxy
{
    /// <summary>
    /// Constants and helpers for reading flash dump files and stepping through the circular flash
    /// address and array-number space.
    /// </summary>
    public class DataCommon
    {
        public const int MaxDataPoints = 1024*1024;
        public const int MaxFlashRegisters = 16777216;
        public const uint MinAddress = 0x40000;
        /// <summary>
        /// The highest start address that still leaves room for one full array; for example 0x40000
        /// + 16777216 - 16 gives 0x103FFF0.
        /// </summary>
        public const uint MaxAddress = MinAddress + MaxFlashRegisters - DataRegisterWidth;
        public const uint DataRegisterWidth = 16;
        /// <summary>
        /// Each data array is 16 registers of two bytes, so 32 bytes.
        /// </summary>
        public const uint DataByteWidth = DataRegisterWidth*2;

        /// <summary>
        /// Reads the whole file into memory; a single Read call is trusted to fill the buffer.
        /// </summary>
        public static byte[] ReadBinaryFile(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                using (var reader = new BinaryReader(stream))
                {
                    var result = new byte[reader.BaseStream.Length];
                    reader.Read(result, 0, result.Length);
                    return result;
                }
            }
        }

        /// <summary>
        ///     Reads a block of raw bytes from a file.
        /// </summary>
        /// <param name="filePath">path to file</param>
        /// <param name="start">start byte offset</param>
        /// <param name="count">byte length to read</param>
        /// <returns>byte array</returns>
        public static byte[] ReadDataBlockFromFile(string filePath, uint start, uint count)
        {
            byte[] result;
            using (var reader = new BinaryReader(File.Open(filePath, FileMode.Open)))
            {
                var filesize = (int) reader.BaseStream.Length;
                var filepos = (int) start;
                // Clamps the count so the read stops at end of file; a start past the end gives a
                // negative count cast to a huge uint.
                if (filepos + count > filesize)
                {
                    count = (uint) (filesize - filepos);
                }
                reader.BaseStream.Seek(filepos, SeekOrigin.Begin);
                result = reader.ReadBytes((int) count);
            }
            return result;
        }

        // Devised for the binary file that shadows supermemory flash
        public static byte[] ReadDataArrayFromFile(string filePath, uint arrayNumber, uint count)
        {
            // Converts the array count into bytes before the file-size clamp, which works in
            // bytes.
            count *= DataByteWidth;

            if (!File.Exists(filePath)) return null;

            byte[] result;
            using (var reader = new BinaryReader(File.Open(filePath, FileMode.Open)))
            {
                var filesize = (int) reader.BaseStream.Length;
                // Array numbers are relative to the start of this file, at 32 bytes per array; for
                // example array 3 starts at byte 96.
                var filepos = (int) arrayNumber*(int)DataByteWidth;
                if (filepos + count > filesize)
                {
                    count = (uint) (filesize - filepos);
                }
                reader.BaseStream.Seek(filepos, SeekOrigin.Begin);
                result = reader.ReadBytes((int) count);
            }
            return result;
        }

        internal static DateTime ConvertSampleTimeToUtc(DateTime sampleTime, int offsetFromUtcMinutes)
        {
            var offset = new TimeSpan(0,0, offsetFromUtcMinutes, 0);
            sampleTime -= offset; // subtract the amount that it's over to put it in UTC
            return DateTime.SpecifyKind(sampleTime, DateTimeKind.Utc);
        }

        /// <summary>
        ///     Gets a chunk of raw data from a flash memory module, and separates the bytes into a
        ///     "fully raw", raw signal and sensor data
        /// </summary>
        /// <param name="rawData">byte array containing node data</param>
        /// <param name="dataList"> list of datas to be unpacked</param>
        /// <param name="offsetFromUtcMinutes">offset from data provider time to UTC (minutes)</param>
        /// <returns>number of data arrays unpacked</returns>
        internal static int UnpackDataArraysFromBlock(byte[] rawData, List<PartialRawData> dataList, int offsetFromUtcMinutes)
        {
            uint index = 0;
            int dataCount = 0;
            do
            {
                try
                {
                    var data = new PartialRawData();
                    // UnPack advances index past the bytes it consumed, which is how the loop
                    // moves from one array to the next.
                    data.UnPack(rawData.ToArray(), ref index); // don't send the reference since we'll need the reference incremented
                    data.SampleTime = ConvertSampleTimeToUtc(data.SampleTime, offsetFromUtcMinutes); 
                    dataList.Add(data);
                    dataCount++;
                }
                catch (Exception e)
                {
                    ApplicationLog.UseGlobalLogger(MessageLevel.Alert, "GarveVio.Proxy.DataCommon", e.Message);
                    // On a failed unpack, skips the leftover bytes that are not a whole multiple
                    // of the array width; when the remainder is zero, index does not move and the
                    // same position is retried.
                    index += (uint)((rawData.Length - index) % DataByteWidth);
                }
            } while (index < rawData.Length);

            return dataCount;
        }

        public static void ModifyAddress(ref uint address, int arrayCount)
        {
            // delta is a long (uint times int), so a negative arrayCount moves the address
            // backwards.
            var delta = DataRegisterWidth*arrayCount;
            var proposedAddress = delta + address;
            if (proposedAddress > MaxAddress)
            {
                // Wraps past the top back into the bottom of the flash address range.
                proposedAddress = proposedAddress - MaxAddress - DataRegisterWidth + MinAddress;
            }
            else if (proposedAddress < MinAddress)
            {
                proposedAddress = MaxAddress + DataRegisterWidth - (MinAddress - proposedAddress);
            }
            address = (uint)(proposedAddress);
        }

        public static void IncrementAddress(ref uint address, int arrayCount)
        {
            var delta = (uint)(DataRegisterWidth * arrayCount);
            // Like ModifyAddress, this wraps past the top back into the bottom of the flash
            // address range.
            if (address + delta > MaxAddress)
            {
                address = address + delta - MaxAddress - DataRegisterWidth + MinAddress;
            }
            else
            {
                address = address + delta;
            }
        }

        public static void IncrementArrayNumber(ref uint arrayNumber, int arrayCount)
        {
            var delta = (uint)(arrayCount);
            // Array numbers wrap at MaxDataPoints; for example 1048570 plus 10 becomes 4.
            if (arrayNumber + delta >= MaxDataPoints)
            {
                arrayNumber = arrayNumber + delta - MaxDataPoints;
            }
            else
            {
                arrayNumber = arrayNumber + delta;
            }
        }

        /// <summary>
        /// Expects an even-length hex string with two characters per byte; an odd length throws on
        /// the last Substring.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        /// <summary>
        /// This is of some diagnostic value.  It allows us to see the number and kind of packages
        /// that made it through the radio data exchange.
        /// In a couple special cases such as "1" or "9" the node failed to see a start packet
        /// from the proxy on the downlink, and it is thought this is caused by the wrong deployment channel being
        /// programmed into the affected nodes.
        /// </summary>
        public static string ReportPacketTypeCounts(List<PartialRawData> dataList)
        {
            if (dataList.Count == 0) return null;
            var packageReport = new StringBuilder(dataList.FirstOrDefault()?.SerialNumber + " ");
            var codeCounts = new uint[10];
            foreach (var x in dataList)
            {
                // Codes are expected in 0xD0 to 0xD9; any other code indexes outside the ten
                // counters and throws.
                codeCounts[x.Code - 0xd0]++;
            }
            byte code = 0xd0;
            foreach (var c in codeCounts)
            {
                packageReport.Append($"{code:X2} = {c}, ");
                code += 1;
            }
            return packageReport.ToString();
        }
    }
}

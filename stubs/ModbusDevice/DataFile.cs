// Stand-in for a Modbus RTU slave device: loads its register banks; see ModbusSlave.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ModbusDevice
{
    /// <summary>
    /// Loads the register banks of a data file: text, one item a line, '#' starts a comment (not
    /// inside double quotes), blank lines are skipped. Numbers are decimal or 0x hex, and may be
    /// negative.
    /// <code>
    /// slave 1            the bank the next lines fill (slave address 1 to 247)
    /// @ 3584             the register address the next value goes to (32 bits: @ 0x40000 is flash)
    /// 770                a 16-bit value (-32768 to 65535) in one register
    /// long 50123         a 32-bit value in two registers, low word first
    /// float -0.034       a float in two registers, low word first
    /// text 6150E         ASCII, two characters a register, the first in the high byte; an odd
    /// text "AB C"        length is padded with a zero byte; quotes keep spaces
    /// hex 00D0 C9EE 0000 bytes, two a register, the first in the high byte (spaces are ignored)
    /// </code>
    /// Each value goes to the current address, which then moves past it. Every register is
    /// big-endian on the wire.
    /// </summary>
    public static class DataFile
    {
        public static Dictionary<byte, Dictionary<uint, ushort>> Load(string path)
        {
            var banks = new Dictionary<byte, Dictionary<uint, ushort>>();
            Dictionary<uint, ushort> bank = null;
            uint address = 0;
            var lineNumber = 0;
            foreach (var rawLine in File.ReadAllLines(path))
            {
                lineNumber++;
                var line = StripComment(rawLine).Trim();
                if (line.Length == 0)
                    continue;
                var space = line.IndexOfAny(new[] { ' ', '\t' });
                var keyword = space < 0 ? line : line.Substring(0, space);
                var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                try
                {
                    switch (keyword)
                    {
                        case "slave":
                            var slave = (byte)Number(rest, 1, 247);
                            if (!banks.TryGetValue(slave, out bank))
                                banks[slave] = bank = new Dictionary<uint, ushort>();
                            continue;
                        case "@":
                            address = (uint)Number(rest, 0, uint.MaxValue);
                            continue;
                    }
                    if (bank == null)
                        throw new FormatException("a value before the first 'slave' line");
                    switch (keyword)
                    {
                        case "long":
                            PutWords(bank, ref address, (uint)Number(rest, int.MinValue, uint.MaxValue));
                            break;
                        case "float":
                            var bits = BitConverter.ToUInt32(BitConverter.GetBytes(float.Parse(rest, CultureInfo.InvariantCulture)), 0);
                            PutWords(bank, ref address, bits);
                            break;
                        case "text":
                            if (rest.Length >= 2 && rest.StartsWith("\"") && rest.EndsWith("\""))
                                rest = rest.Substring(1, rest.Length - 2);
                            PutBytes(bank, ref address, Encoding.ASCII.GetBytes(rest));
                            break;
                        case "hex":
                            var digits = rest.Replace(" ", "").Replace("\t", "");
                            if (digits.Length % 2 != 0)
                                throw new FormatException("odd number of hex digits");
                            var bytes = new byte[digits.Length / 2];
                            for (var i = 0; i < bytes.Length; i++)
                                bytes[i] = Convert.ToByte(digits.Substring(2 * i, 2), 16);
                            PutBytes(bank, ref address, bytes);
                            break;
                        default:
                            bank[address++] = (ushort)Number(line, short.MinValue, ushort.MaxValue);
                            break;
                    }
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
                {
                    throw new FormatException(string.Format("{0} line {1}: {2}", path, lineNumber, e.Message), e);
                }
            }
            return banks;
        }

        private static string StripComment(string line)
        {
            var quoted = false;
            for (var i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                    quoted = !quoted;
                else if (line[i] == '#' && !quoted)
                    return line.Substring(0, i);
            }
            return line;
        }

        private static long Number(string text, long min, long max)
        {
            var negative = text.StartsWith("-");
            var digits = negative ? text.Substring(1) : text;
            var value = digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? Convert.ToInt64(digits.Substring(2), 16)
                : long.Parse(digits, NumberStyles.None, CultureInfo.InvariantCulture);
            if (negative)
                value = -value;
            if (value < min || value > max)
                throw new FormatException(string.Format("{0} is out of range", text));
            return value;
        }

        /// <summary>
        /// Low word first.
        /// </summary>
        private static void PutWords(Dictionary<uint, ushort> bank, ref uint address, uint value)
        {
            bank[address++] = (ushort)value;
            bank[address++] = (ushort)(value >> 16);
        }

        private static void PutBytes(Dictionary<uint, ushort> bank, ref uint address, byte[] bytes)
        {
            for (var i = 0; i < bytes.Length; i += 2)
                bank[address++] = (ushort)(bytes[i] << 8 | (i + 1 < bytes.Length ? bytes[i + 1] : 0));
        }
    }
}

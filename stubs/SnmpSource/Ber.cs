// Stand-in for the SNMP library "SnmpSource" (not served by any package registry): the BER
// encoding and decoding that its SNMP messages use.
using System;
using System.Collections.Generic;
using System.Text;

namespace SnmpSource
{
    internal static class Ber
    {
        internal const int SEQUENCE = 0x30;

        /// <summary>
        /// Builds one tag-length-value element from the given contents, which are joined in order.
        /// </summary>
        internal static byte[] Tlv(int tag, params byte[][] contents)
        {
            int length = 0;
            foreach (byte[] content in contents)
                length += content.Length;

            List<byte> result = new List<byte>(length + 6);
            result.Add((byte)tag);
            if (length < 0x80)
            {
                result.Add((byte)length);
            }
            else
            {
                // Long form: 0x80 plus the count of length bytes, then the length big-endian.
                List<byte> lengthBytes = new List<byte>();
                for (int rest = length; rest != 0; rest >>= 8)
                    lengthBytes.Insert(0, (byte)rest);
                result.Add((byte)(0x80 | lengthBytes.Count));
                result.AddRange(lengthBytes);
            }
            foreach (byte[] content in contents)
                result.AddRange(content);
            return result.ToArray();
        }

        /// <summary>
        /// Shortest two's complement form of a signed number.
        /// </summary>
        internal static byte[] Integer(long value)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            } while (!(value == 0 && (bytes[0] & 0x80) == 0) && !(value == -1 && (bytes[0] & 0x80) != 0));
            return bytes.ToArray();
        }

        /// <summary>
        /// Shortest form of an unsigned number, with a leading zero byte when the top bit is set.
        /// </summary>
        internal static byte[] Unsigned(ulong value)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            } while (value != 0);
            if ((bytes[0] & 0x80) != 0)
                bytes.Insert(0, 0);
            return bytes.ToArray();
        }

        /// <summary>
        /// Encodes a dotted OID such as "1.3.6.1.2.1.1.5.0" (a leading dot is allowed).
        /// </summary>
        internal static byte[] Oid(string text)
        {
            string[] parts = text.Trim('.').Split('.');
            List<byte> bytes = new List<byte>();
            // The first two arcs share one subidentifier: 40 * first + second.
            AddArc(bytes, ulong.Parse(parts[0]) * 40 + (parts.Length > 1 ? ulong.Parse(parts[1]) : 0));
            for (int i = 2; i < parts.Length; ++i)
                AddArc(bytes, ulong.Parse(parts[i]));
            return bytes.ToArray();
        }

        // Base 128, most significant group first, every byte but the last with the top bit set.
        private static void AddArc(List<byte> bytes, ulong arc)
        {
            int start = bytes.Count;
            bytes.Add((byte)(arc & 0x7F));
            while ((arc >>= 7) != 0)
                bytes.Insert(start, (byte)(0x80 | (arc & 0x7F)));
        }

        /// <summary>
        /// Reads the element at pos: returns its tag, gives where its content starts and how long it
        /// is, and moves pos past the element.
        /// </summary>
        internal static int Read(byte[] buffer, ref int pos, out int start, out int length)
        {
            int tag = buffer[pos++];
            length = buffer[pos++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                while (count-- > 0)
                    length = (length << 8) | buffer[pos++];
            }
            start = pos;
            pos += length;
            if (pos > buffer.Length)
                throw new FormatException("The SNMP message is truncated.");
            return tag;
        }

        internal static long ToInteger(byte[] buffer, int start, int length)
        {
            long value = (length > 0 && (buffer[start] & 0x80) != 0) ? -1 : 0;
            for (int i = start; i < start + length; ++i)
                value = (value << 8) + buffer[i];
            return value;
        }

        internal static ulong ToUnsigned(byte[] buffer, int start, int length)
        {
            ulong value = 0;
            for (int i = start; i < start + length; ++i)
                value = (value << 8) + buffer[i];
            return value;
        }

        internal static string ToOid(byte[] buffer, int start, int length)
        {
            StringBuilder text = new StringBuilder();
            ulong arc = 0;
            for (int i = start; i < start + length; ++i)
            {
                arc = (arc << 7) | (ulong)(buffer[i] & 0x7F);
                if ((buffer[i] & 0x80) != 0)
                    continue;
                if (text.Length == 0)
                {
                    ulong first = Math.Min(arc / 40, 2);
                    text.Append(first).Append('.').Append(arc - first * 40);
                }
                else
                {
                    text.Append('.').Append(arc);
                }
                arc = 0;
            }
            return text.ToString();
        }
    }
}

// Stand-in: the small BER reader and writer that the printer stand-in's SNMP v1 agent needs.
// Not the app's SNMP library; only what SNMP v1 GET and SET messages use.
namespace Stubs.Printer
{
    internal static class Ber
    {
        public const byte Integer = 0x02;
        public const byte OctetString = 0x04;
        public const byte ObjectId = 0x06;
        public const byte Sequence = 0x30;
        public const byte GetRequest = 0xA0;
        public const byte GetResponse = 0xA2;
        public const byte SetRequest = 0xA3;

        /// <summary>
        /// Reads the TLV at pos, gives where its content starts and how long it is, and moves pos
        /// past it. Throws on data that runs past the buffer.
        /// </summary>
        public static byte Read(byte[] buf, ref int pos, out int start, out int length)
        {
            // High tag numbers, which BER spreads over several bytes, are not read; the tag is one
            // byte.
            byte tag = buf[pos++];
            int len = buf[pos++];
            if ((len & 0x80) != 0)
            {
                int count = len & 0x7F;
                // BER also allows the indefinite form and longer length counts; both throw here.
                if (count == 0 || count > 3)
                {
                    throw new FormatException("unsupported BER length");
                }
                len = 0;
                for (int i = 0; i < count; i++)
                {
                    len = (len << 8) | buf[pos++];
                }
            }
            if (pos + len > buf.Length)
            {
                throw new FormatException("BER length past the end");
            }
            start = pos;
            length = len;
            pos += len;
            return tag;
        }

        public static long ReadInteger(byte[] buf, int start, int length)
        {
            if (length < 1 || length > 8)
            {
                throw new FormatException("bad INTEGER length");
            }
            long value = (sbyte)buf[start];
            for (int i = 1; i < length; i++)
            {
                value = (value << 8) | buf[start + i];
            }
            return value;
        }

        public static string ReadOid(byte[] buf, int start, int length)
        {
            if (length < 1)
            {
                throw new FormatException("empty OID");
            }
            // Only the first byte gives the first two arcs, though BER lets that value span
            // several bytes.
            var arcs = new List<string> { (buf[start] / 40).ToString(), (buf[start] % 40).ToString() };
            long arc = 0;
            for (int i = 1; i < length; i++)
            {
                arc = (arc << 7) | (uint)(buf[start + i] & 0x7F);
                if ((buf[start + i] & 0x80) == 0)
                {
                    arcs.Add(arc.ToString());
                    arc = 0;
                }
            }
            return string.Join(".", arcs);
        }

        public static byte[] Tlv(byte tag, byte[] content)
        {
            var result = new List<byte> { tag };
            int len = content.Length;
            if (len < 0x80)
            {
                result.Add((byte)len);
            }
            else if (len <= 0xFF)
            {
                result.Add(0x81);
                result.Add((byte)len);
            }
            else
            {
                // Lengths above 0xFFFF, which BER allows, get no longer form here.
                result.Add(0x82);
                result.Add((byte)(len >> 8));
                result.Add((byte)len);
            }
            result.AddRange(content);
            return result.ToArray();
        }

        public static byte[] Tlv(byte tag, IEnumerable<byte[]> parts)
        {
            return Tlv(tag, parts.SelectMany(p => p).ToArray());
        }

        /// <summary>
        /// Shortest two's-complement form, as BER asks.
        /// </summary>
        public static byte[] EncodeInteger(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));
            return Tlv(Integer, bytes.ToArray());
        }
    }
}

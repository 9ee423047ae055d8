/*
 * Serializes an SNMP message held in a SnmpBase into BER bytes on a stream supplied by the caller.
 * BerEncode runs two passes over the same data. The first pass writes every field into a scratch
 * stream only to learn each encoded size, and stores each binding's sequence length in its
 * MessLen. The second pass writes the real bytes in wire order and uses those sizes for every
 * definite-length header. The protected helpers each append one tag-length-value item to a
 * MemoryStream and return how many bytes they added, or -1 when an octet string value has a type
 * they don't accept; both passes must pick the same helper for each field.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Library.Network.Snmp
{
    /// <summary>
    /// Holds only static encoders plus one instance entry point, with no fields, so an instance
    /// carries no state from one call to the next.
    /// </summary>
    class OidEncode
    {
        /// <summary>
        /// Writes one raw tag byte and reports its size, so callers can add it to a running total
        /// in the same way as the other helpers.
        /// </summary>
        protected static int BerEncTag(MemoryStream pt, byte tag)
        {
            pt.WriteByte( tag);
            return 1;
        }

        /// <summary>
        /// Emits an empty NULL value as the tag followed by a zero length, two bytes in all.
        /// </summary>
        protected static int BerEncNull(MemoryStream pt)
        {
            pt.WriteByte(SnmpConstants.Syntax.NullTag);
            pt.WriteByte( 0);
            return 2;
        }

        /// <summary>
        /// Encodes an exception value in the same shape as NULL but with the caller's tag, so each
        /// such value takes exactly two bytes: the id and a zero length.
        /// </summary>
        protected static int BerEncException(MemoryStream pt, byte id)
        {
            pt.WriteByte( id);
            pt.WriteByte( 0);
            return 2;
        }

        /// <summary>
        /// Writes a BER definite length and returns how many bytes it took. Short form covers 0 to
        /// 127 in one byte; long form writes 0x81 or 0x82 first, then one or two big-endian length
        /// bytes.
        /// </summary>
        protected static int BerEncLen(MemoryStream pt, int len)
        {
            int addLen;
            // For example, 100 gives the single byte 0x64 and returns 1.
            if (len < 128)
            {
                pt.WriteByte((byte)len);
                addLen = 1;
            }
            else if (len < 256)
            {
                // Example: 200 is not below 128, so this writes 0x81 then 0xC8 and returns 2.
                pt.WriteByte(129);
                pt.WriteByte((byte)len);
                addLen = 2;
            }
            else
            {
                // Example: 300 writes 0x82, 0x01, 0x2C and returns 3; two length bytes hold values
                // up to 65535, and only the low 16 bits of len are written.
                pt.WriteByte(130);
                pt.WriteByte((byte)(len >> 8));
                pt.WriteByte((byte)len);
                addLen = 3;
            }
            return addLen;
        }

        /// <summary>
        /// Encodes a dotted OID string as an OBJECT IDENTIFIER item and returns the total bytes
        /// added. The content goes into oidPt first because its length has to be written before it.
        /// The first two arcs share one byte. Each later arc becomes base-128 groups, most
        /// significant first, with the high bit set on every byte except the last. Each part must
        /// parse as a uint, and the string needs at least two parts unless it is exactly "0".
        /// </summary>
        protected static int BerEncOid(MemoryStream pt, string oid)
        {
            int i;

            // Scratch buffer for the content bytes only; they are copied to pt once their count is
            // known.
            MemoryStream oidPt = new MemoryStream();

            // The "0" case below returns before numbers[1] is read, so a one-part string is
            // accepted only in that form.
            string[] numbers = oid.Split('.');

            // The tag is written before any branch, so both the dummy path and the normal path
            // begin with it.
            pt.WriteByte(SnmpConstants.Syntax.ObjectIdentifier);
            /*oid = 0 zum Erstellen eines Dummy Varbinds im GetBulk Request Packet.*/
            if (string.Equals(oid, "0"))
            {
                // Length 1 and a content byte of 0 follow the tag, so tag, length and value make
                // the 3 bytes returned.
                pt.WriteByte(1);
                pt.WriteByte(0);
                return 3;
            }

            // The first content byte packs the first two arcs as first*40+second. For
            // "1.3.6.1.2.1.1.1.0" that is 1*40+3 = 43 (0x2B); the cast keeps only the low 8 bits.
            oidPt.WriteByte((byte)(uint.Parse(numbers[0]) * 40 + uint.Parse(numbers[1])));

            // Counts content bytes as they are written, starting with the combined byte above.
            int oidLength = 1;

            // Covers the arcs from the third one on. Continuing the example, 6, 1, 2, 1, 1, 1 and
            // 0 are each below 128, so each takes one byte and oidLength ends at 8.
            for (i = 2; i < numbers.Length; i++)
            {
                // The mask tests below ask whether the value fits in 7, 14, 21 or 28 bits;
                // anything wider takes five groups, which is enough for all 32 bits.
                var val = uint.Parse(numbers[i]);
                /*Prüfen ob Value 1 oder 2 Octet lang.*/
                if ((val & 0xffffff80uL) == 0)
                {
                    /*Value zu 1 Octet.*/
                    oidPt.WriteByte((byte)val);
                    oidLength++;
                }
                else if ((val & 0xffffc000uL) == 0)
                {
                    /*Value zu 2 Octet.*/
                    oidPt.WriteByte((byte)(0x80 | (val >> 7)));
                    // With 300, the line above gives 0x80|(300>>7) = 0x82, and this line gives
                    // 300&0x7F = 44 (0x2C); the clear high bit marks the end of the arc.
                    oidPt.WriteByte((byte)(0x7f & val));
                    oidLength += 2;
                }
                else if ((val & 0xffe00000uL) == 0)
                {
                    /*Value zu 3 Octet.*/
                    oidPt.WriteByte((byte)(0x80 | (val >> 14)));
                    // The byte cast drops the bits above the seven wanted for this group, and the
                    // OR keeps the continuation flag set, so middle groups need no extra mask.
                    oidPt.WriteByte((byte)(0x80 | (val >> 7)));
                    oidPt.WriteByte((byte)(0x7f & val));
                    oidLength += 3;
                }
                else if ((val & 0xf0000000uL) == 0)
                {
                    /*Value zu 4 Octet.*/
                    oidPt.WriteByte((byte)(0x80 | (val >> 21)));
                    oidPt.WriteByte((byte)(0x80 | (val >> 14)));
                    oidPt.WriteByte((byte)(0x80 | (val >> 7)));
                    oidPt.WriteByte((byte)(0x7f & val));
                    oidLength += 4;
                }
                else /*Value zu 5 Octet.*/
                {
                    // The top group holds at most 4 bits, since a uint shifted right by 28 is at
                    // most 15.
                    oidPt.WriteByte((byte)(0x80 | (val >> 28)));
                    oidPt.WriteByte((byte)(0x80 | (val >> 21)));
                    oidPt.WriteByte((byte)(0x80 | (val >> 14)));
                    oidPt.WriteByte((byte)(0x80 | (val >> 7)));
                    oidPt.WriteByte((byte)(0x7f & val));
                    oidLength += 5;
                }
            }

            // A short content takes a one-byte length, so the total is tag plus length byte plus
            // content: 10 for the example above.
            if (oidLength < 128)
            {
                pt.WriteByte((byte)oidLength);
                pt.Write(oidPt.ToArray(), 0, (int)oidPt.Length);
                return oidLength + 2;
            }
            else
            {
                /*Pointer für Länge des Encodings im OID Encoding.*/
                int lenLen = BerEncLen(pt, oidLength);
                // The content follows the long-form length header written just before.
                pt.Write(oidPt.ToArray(), 0, (int)oidPt.Length);
                // The total counts the tag byte, the lenLen length bytes and the content.
                return oidLength + 1 + lenLen;
            }
        }

        /// <summary>
        /// Writes a tag, a length and the bytes of an OctStr. When its Length equals
        /// GetStringLength, the bytes come from the ASCII encoding of GetString; otherwise they
        /// come from ToArray. The length header always uses Length, so in the string branch both
        /// counts are equal by that test.
        /// </summary>
        protected static int BerEncOctetString(MemoryStream pt, OctStr octstr, byte tag)
        {
            /*OctetString Länge.*/
            int len = octstr.Length;
            byte[] bytes = octstr.ToArray();

            pt.WriteByte( tag);

            int addLen = 1;

            addLen += BerEncLen(pt, len);
            // Encoding.ASCII turns each char into one byte and writes '?' for any char above 0x7F,
            // so the byte count stays equal to the char count.
            if (len == octstr.GetStringLength())
            {
                pt.Write(Encoding.ASCII.GetBytes(octstr.GetString()), 0, octstr.GetStringLength());
            } else
            {
                pt.Write(bytes, 0, len);
            }
            // The result is 1 for the tag, plus the length header, plus the content.
            addLen += len;

            return addLen;
        }

        /// <summary>
        /// Accepts either a plain string or an OctStr; BerEncode uses it for the community names
        /// and for binding values. Any other type, including null, fails both type tests and
        /// returns -1 before anything is written, so the stream is left unchanged on that failure.
        /// </summary>
        protected static int BerEncOctetString(MemoryStream pt, Object octstr, byte tag)
        {
            int len;
            byte[] bytes = null;
            string tmpStr = String.Empty;

            // A string is written as ASCII, with its char count as the length; "abc" gives the
            // tag, 0x03 and three bytes, returning 5.
            if (octstr is string string_octetString)
            {
                len = (string_octetString).Length;
                tmpStr = string_octetString;
            } else if (octstr is OctStr)
            {
                len = ((OctStr)octstr).Length;
                // When the two lengths differ, the raw bytes are kept here; otherwise the text is
                // kept below and ASCII-encoded, as in the OctStr overload.
                if (len != ((OctStr)octstr).GetStringLength())
                {
                    bytes = ((OctStr)octstr).ToArray();
                }
                else
                {
                    tmpStr = ((OctStr)octstr).GetString();
                }
            } else
            {
                return(-1);
            }

            pt.WriteByte( tag);

            int addLen = 1;

            addLen += BerEncLen(pt, len);
            // bytes stays null for plain strings and for OctStr values whose lengths matched, so
            // both of those are written from tmpStr.
            if (bytes == null)
            {
                pt.Write(Encoding.ASCII.GetBytes(tmpStr), 0, len);
            } else
            {
                pt.Write(bytes, 0, len);
            }
            addLen += len;

            return addLen;
        }
        /// <summary>
        /// Writes a tag, a BER length of the array's size and then the array's bytes. It returns 1
        /// plus the length header plus the array size; a null array throws at the first .Length.
        /// </summary>
        protected static int BerEncString(MemoryStream pt, byte[] octstr, byte tag)
        {
            int len = octstr.Length;
            byte[] bytes = octstr.ToArray();

            pt.WriteByte( tag);

            int addLen = 1;

            addLen += BerEncLen(pt, len);
            if (len == octstr.Length)
            {
                pt.Write(octstr, 0, octstr.Length);
            }
            else
            {
                pt.Write(bytes, 0, len);
            }
            addLen += len;

            return addLen;
        }

        /// <summary>
        /// Encodes a signed 32-bit value in the fewest big-endian two's-complement bytes, after the
        /// tag and length. Negative values drop leading 0xFF bytes as long as the next byte still
        /// has its top bit set. Non-negative values drop leading zero bytes as long as the next
        /// byte's top bit is clear, so the sign still reads correctly.
        /// </summary>
        protected static int BerEncInteger(MemoryStream pt, int integer, byte tag)
        {
            pt.WriteByte( tag);

            int addLen = 1;
            // The int is widened to long with sign extension, so masking with 0x80000000L tests
            // its sign bit.
            if ((integer & 0x80000000L) != 0)
            {
                // True when the upper 25 bits are all ones, that is for -128 to -1; for -1 the
                // content is the single byte 0xFF and the method returns 3.
                if ((integer & 0xffffff80L) == 0xffffff80L)
                {
                    integer &= 0xff;
                    addLen += BerEncLen(pt, 1);
                    pt.WriteByte( (byte)integer);
                    addLen++;
                }
                else if ((integer & 0xffff8000L) == 0xffff8000L)
                {
                    // Example: -200 is 0xFFFFFF38. Its bit 7 is clear, so the one-byte test above
                    // failed, and this branch writes 0xFF 0x38 and returns 4.
                    integer &= 0xffff;
                    addLen += BerEncLen(pt, 2);
                    pt.WriteByte( (byte)(integer >> 8));
                    pt.WriteByte( (byte)integer);
                    addLen += 2;
                }
                else if ((integer & 0xff800000L) == 0xff800000L)
                {
                    integer &= 0xffffff;
                    addLen += BerEncLen(pt, 3);
                    pt.WriteByte( (byte)(integer >> 16));
                    pt.WriteByte( (byte)(integer >> 8));
                    pt.WriteByte( (byte)integer);
                    addLen += 3;
                }
                else
                {
                    // Values from int.MinValue to -8388609 need all four bytes; the mask leaves
                    // the value unchanged.
                    integer = (int)(integer & 0xffffffffL);
                    addLen += BerEncLen(pt, 4);
                    pt.WriteByte( (byte)(integer >> 24));
                    pt.WriteByte( (byte)(integer >> 16));
                    pt.WriteByte( (byte)(integer >> 8));
                    pt.WriteByte( (byte)integer);
                    addLen += 4;
                }
            }
            else
            {
                // Values 0 to 127 fit in one byte. 128 fails this test because bit 7 is set, so
                // the next branch writes 0x00 0x80, which keeps it from being read as negative.
                if ((integer & 0xffffff80L) == 0)
                {
                    addLen += BerEncLen(pt, 1);
                    pt.WriteByte( (byte)integer);
                    addLen++;
                }
                else if ((integer & 0xffff8000L) == 0)
                {
                    addLen += BerEncLen(pt, 2);
                    pt.WriteByte( (byte)(integer >> 8));
                    pt.WriteByte( (byte)integer);
                    addLen += 2;
                }
                else if ((integer & 0xff800000L) == 0)
                {
                    addLen += BerEncLen(pt, 3);
                    pt.WriteByte( (byte)(integer >> 16));
                    pt.WriteByte( (byte)(integer >> 8));
                    pt.WriteByte( (byte)integer);
                    addLen += 3;
                }
                else if ((integer & 0x80000000L) == 0)
                {
                    // Values from 8388608 up to int.MaxValue take four bytes.
                    addLen += BerEncLen(pt, 4);
                    pt.WriteByte( (byte)(integer >> 24));
                    pt.WriteByte( (byte)(integer >> 16));
                    pt.WriteByte( (byte)(integer >> 8));
                    pt.WriteByte( (byte)integer);
                    addLen += 4;
                }
                else
                {
                    addLen += BerEncLen(pt, 5);
                    pt.WriteByte( 0);
                    pt.WriteByte( (byte)(integer >> 24));
                    pt.WriteByte( (byte)(integer >> 16));
                    pt.WriteByte( (byte)(integer >> 8));
                    pt.WriteByte( (byte)integer);
                    addLen += 5;
                }
            }
            return addLen;
        }

        /// <summary>
        /// Unsigned variant, used for counters, gauges and time ticks. It follows the same
        /// byte-count rules as non-negative ints, plus a fifth case: values of 0x80000000 and above
        /// get a leading zero byte so the first content byte's top bit is clear.
        /// </summary>
        protected static int BerEncUInteger32(MemoryStream pt, uint integer, byte tag)
        {
            pt.WriteByte( tag);

            int addLen = 1;

            if ((integer & 0xffffff80L) == 0)
            {
                addLen += BerEncLen(pt, 1);
                pt.WriteByte( (byte)integer);
                addLen++;
            }
            else if ((integer & 0xffff8000L) == 0)
            {
                addLen += BerEncLen(pt, 2);
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 2;
            }
            else if ((integer & 0xff800000L) == 0)
            {
                addLen += BerEncLen(pt, 3);
                pt.WriteByte( (byte)(integer >> 16));
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 3;
            }
            else if ((integer & 0x80000000L) == 0)
            {
                addLen += BerEncLen(pt, 4);
                pt.WriteByte( (byte)(integer >> 24));
                pt.WriteByte( (byte)(integer >> 16));
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 4;
            }
            else
            {
                // Example: 4294967295 is written as 00 FF FF FF FF after the tag and a length of
                // 5, returning 7.
                addLen += BerEncLen(pt, 5);
                pt.WriteByte( 0);
                pt.WriteByte( (byte)(integer >> 24));
                pt.WriteByte( (byte)(integer >> 16));
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 5;
            }

            return addLen;
        }

        /// <summary>
        /// Unsigned 64-bit variant. Each mask checks whether the value fits in 7, 15, 23 and so on
        /// up to 63 bits, so the content takes 1 to 8 bytes, and a ninth, leading zero byte once
        /// bit 63 is set.
        /// </summary>
        protected static int BerEncUInteger64(MemoryStream pt, ulong integer, byte tag)
        {
            pt.WriteByte( tag);

            int addLen = 1;

            if ((integer & 0xffffffffffffff80uL) == 0)
            {
                addLen += BerEncLen(pt, 1);
                pt.WriteByte( (byte)integer);
                addLen++;
            }
            else if ((integer & 0xffffffffffff8000uL) == 0)
            {
                addLen += BerEncLen(pt, 2);
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 2;
            }
            else if ((integer & 0xffffffffff800000uL) == 0)
            {
                addLen += BerEncLen(pt, 3);
                pt.WriteByte( (byte)(integer >> 16));
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 3;
            }
            else if ((integer & 0xffffffff80000000uL) == 0)
            {
                addLen += BerEncLen(pt, 4);
                pt.WriteByte( (byte)(integer >> 24));
                pt.WriteByte( (byte)(integer >> 16));
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 4;
            }
            else if ((integer & 0xffffff8000000000uL) == 0)
            {
                addLen += BerEncLen(pt, 5);
                pt.WriteByte( (byte)(integer >> 32));
                pt.WriteByte( (byte)(integer >> 24));
                pt.WriteByte( (byte)(integer >> 16));
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 5;
            }
            else if ((integer & 0xffff800000000000uL) == 0)
            {
                addLen += BerEncLen(pt, 6);
                pt.WriteByte( (byte)(integer >> 40));
                pt.WriteByte( (byte)(integer >> 32));
                pt.WriteByte( (byte)(integer >> 24));
                pt.WriteByte( (byte)(integer >> 16));
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 6;
            }
            else if ((integer & 0xff80000000000000uL) == 0)
            {
                addLen += BerEncLen(pt, 7);
                pt.WriteByte( (byte)(integer >> 48));
                pt.WriteByte( (byte)(integer >> 40));
                pt.WriteByte( (byte)(integer >> 32));
                pt.WriteByte( (byte)(integer >> 24));
                pt.WriteByte( (byte)(integer >> 16));
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 7;
            }
            else if ((integer & 0x8000000000000000uL) == 0)
            {
                addLen += BerEncLen(pt, 8);
                pt.WriteByte( (byte)(integer >> 56));
                pt.WriteByte( (byte)(integer >> 48));
                pt.WriteByte( (byte)(integer >> 40));
                pt.WriteByte( (byte)(integer >> 32));
                pt.WriteByte( (byte)(integer >> 24));
                pt.WriteByte( (byte)(integer >> 16));
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 8;
            }
            else
            {
                // Example: 0x8000000000000000 is written as a zero byte and then 80 00 00 00 00 00
                // 00 00, so tag, length 9 and content make 11.
                addLen += BerEncLen(pt, 9);
                pt.WriteByte( 0);
                pt.WriteByte( (byte)(integer >> 56));
                pt.WriteByte( (byte)(integer >> 48));
                pt.WriteByte( (byte)(integer >> 40));
                pt.WriteByte( (byte)(integer >> 32));
                pt.WriteByte( (byte)(integer >> 24));
                pt.WriteByte( (byte)(integer >> 16));
                pt.WriteByte( (byte)(integer >> 8));
                pt.WriteByte( (byte)integer);
                addLen += 9;
            }
            return addLen;
        }
        /// <summary>
        /// Writes a full message to encPt: a SEQUENCE holding the version, the community and a PDU
        /// whose tag is 0xA0 | Operation. The PDU holds the request id, two integer fields and the
        /// binding list. Returns SnmpErrors.NoError, or SnmpErrors.EncodeError when a helper
        /// returns -1. It may change snmp.Operation and each binding's MessLen. An early return in
        /// the second pass leaves part of the message in encPt.
        /// </summary>
        public int BerEncode(SnmpBase snmp, MemoryStream encPt)
        {
            int totalBinds;
            int bindsLen;
            int len;
            int sequenceLen;
            byte tag;
            MemoryStream tmpStr;

            /*BerEncode für VariablenBindings im Packet mit der Größe ihres encodings füllen*/

            tmpStr = new MemoryStream();
            // Sum of all binding encodings, each counted as its sequence tag plus length header
            // plus content; this becomes the length of the bindings SEQUENCE.
            totalBinds = 0;

            // First pass: bytes go to tmpStr only so that their sizes can be counted.
            for(var i = 0; i < snmp.GetVariableBindingsCount(); i++)
            {
                /*BerEncode für Instance OID Eintrag.*/

                VariableBindings varBind = snmp.GetVariableBindings(i);
                // For each binding, the first pass counts the OID item plus the value item, and
                // that sum becomes the binding's content length.
                len = BerEncOid(tmpStr, varBind.InstanceOid);
                if (len == -1)
                    return SnmpErrors.EncodeError;
                sequenceLen = len;
                len = 0;

                /*Switch für Tag des Value Varbind durchlaufen.*/

                tag = (byte)varBind.Syntax;
                // The tag is the binding's Syntax cast to a byte. The second pass below must
                // choose the same helper for each tag, or MessLen will not match the bytes
                // written.
                switch (tag)
                {
                    case SnmpConstants.Syntax.Integer:
                    case (byte)BerTags.Enum:
                        len = BerEncInteger(tmpStr, (int)varBind.IntVal, tag);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    case SnmpConstants.Syntax.Counter:
                    case SnmpConstants.Syntax.Gauge:
                    case SnmpConstants.Syntax.Timeticks:
                        len = BerEncUInteger32(tmpStr, (uint)varBind.IntVal, tag);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    case SnmpConstants.Syntax.Counter64:
                        len = BerEncUInteger64(tmpStr, (ulong)varBind.IntVal, tag);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    case SnmpConstants.Syntax.OctetString:
                    case SnmpConstants.Syntax.IpAddress:
                    case SnmpConstants.Syntax.SnmpOpaque:
                    case (byte)BerTags.BitString:
                        len = BerEncOctetString(tmpStr, varBind.OctetString, tag);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    case SnmpConstants.Syntax.ObjectIdentifier:
                        len = BerEncOid(tmpStr, varBind.ValueOid);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    case SnmpConstants.Syntax.NullTag:
                        len = BerEncNull(tmpStr);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    // Ber, Unsigned32 and unlisted syntaxes write no value, so they add nothing.
                    case (byte)BerTags.Ber:
                        break;
                    case (byte)BerTags.Unsigned32:
                        break;
                    case SnmpConstants.NoSuchInstance:
                    case SnmpConstants.NoSuchObject:
                    case SnmpConstants.EndofMibView:
                        len = BerEncException(tmpStr, tag);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                }

                /*Gesamtlänge auf Länge des Sequence Encoding für partielles Binding DS aufaddieren.*/

                sequenceLen += len;
                // Stored for the second pass, which writes it as this binding's SEQUENCE length.
                // Example: OID 1.3.6.1.2.1.1.1.0 (10 bytes) with a NULL value (2 bytes) gives 12.
                varBind.MessLen = sequenceLen;
                /*Pointer für Länge des Encodings im Varbind Encoding.*/

                totalBinds += sequenceLen;
                // Only the size of the length header matters here. Continuing the example, 12
                // needs one byte, so this binding adds 12 + 1 + 1 = 14 to totalBinds.
                len = BerEncLen(tmpStr, sequenceLen);
                totalBinds += len;
                // This 1 counts the binding's SEQUENCE tag byte.
                totalBinds += 1;
            }

            /*==========Create PDU==========*/
            /* Gesamtlänge auf Länge des Sequence Encoding für Globale PDU aufaddieren.
            */

            bindsLen = totalBinds;

            /*Pointer für Länge des Encodings im Varbind Encoding.*/

            bindsLen += 1;
            // bindsLen becomes the PDU content length: the bindings total, plus the bindings
            // SEQUENCE tag added above and this length header, plus the three integers that
            // follow.
            len = BerEncLen(tmpStr, totalBinds);
            bindsLen += len;

            // Each integer's size depends on its value, so the same value must reach the encoder
            // here and in the second pass.
            len = BerEncInteger(tmpStr, snmp.RequestId, SnmpConstants.Syntax.Integer);
            bindsLen += len;

            /*GetBulk benutzt NonRepeaters und MaxRepetitions variable für sein Error Absenden/Resultat.*/

            if (snmp.Operation == SnmpConstants.Operation.GetBulk)
            {
                /*Non Repeaters*/
                
                len = BerEncInteger(tmpStr, snmp.NonRepeaters, SnmpConstants.Syntax.Integer);
                bindsLen += len;
                /*Max Repetitons*/

                len = BerEncInteger(tmpStr, snmp.MaxRepetitions, SnmpConstants.Syntax.Integer);
                bindsLen += len;
            }
            else
            {
                // For operations other than GetBulk, these two fields carry the error status and
                // the error index.
                len = BerEncInteger(tmpStr, snmp.ErrSts, SnmpConstants.Syntax.Integer);
                bindsLen += len;
                len = BerEncInteger(tmpStr, snmp.ErrIdx, SnmpConstants.Syntax.Integer);
                bindsLen += len;
            }

            /*==========Create the outgoing=========*/
            /*
             Wir überprüfen ob die Operation ein Write(Non Default) oder SetRequest ist: wenn ja, dann set Community Writeable, falls
             nicht, dann Read.

             Add community name for outgoing packet
            */

            if ((SnmpConstants.Operation.Set == snmp.Operation) || (-1 == snmp.Operation))
            {
                /*Set WriteCommunity*/

                len = BerEncOctetString(tmpStr, snmp.WriteCommunity, SnmpConstants.Syntax.OctetString);
                if (len == -1)
                    return SnmpErrors.EncodeError;
            }
            else
            {
                /*Set ReadCommunity*/

                len = BerEncOctetString(tmpStr, snmp.ReadCommunity, SnmpConstants.Syntax.OctetString);
                if (len == -1)
                    return SnmpErrors.EncodeError;
            }

            // Size of the community item, counted so the outer length can include it.
            sequenceLen = len;
            sequenceLen += bindsLen;
            /*Pointer für Länge des Encodings im Varbind Encoding.*/

            len = BerEncLen(tmpStr, bindsLen);
            // The outer content also holds the PDU length header and a fixed 4 bytes: three for
            // the version INTEGER, which fits only versions from 0 to 127, and one for the PDU
            // tag. Example: community "abc" (5 bytes) with bindsLen 40 gives 5 + 40 + 1 + 4 = 50.
            sequenceLen += len;

            /*Dispose Memory Stream.*/
            tmpStr.Dispose();
            /* Add message version lenght + PDU length.
             */

            sequenceLen += 4;

            /*Add 'Global Message' sequence tag.*/

            len = BerEncTag(encPt, SnmpConstants.Syntax.Sequence);
            // The second pass starts here; from now on every byte goes to encPt in wire order.
            if (len == -1)
                return SnmpErrors.EncodeError;
            /*Add 'Length' of 'Global Message'.*/

            len += BerEncLen(encPt, sequenceLen);
            if (len == -1)
                return SnmpErrors.EncodeError;
            /*Add 'Message version' of 'Global Message'.*/

            len += BerEncInteger(encPt, snmp.Ver, SnmpConstants.Syntax.Integer);
            if (len == -1)
                return SnmpErrors.EncodeError;
            /*Add 'Community' of 'Global Message'.*/

            /*==========Create the outgoing=========*/

            /*Add write community for outgoing packet*/
            if ((SnmpConstants.Operation.Set == snmp.Operation) || (-1 == snmp.Operation))
            {
                /* Add Set WriteCommunity.
                 */

                len += BerEncOctetString(encPt, snmp.WriteCommunity, SnmpConstants.Syntax.OctetString);
                if (len == -1)
                    return SnmpErrors.EncodeError;
                /*Wenn die Operation nicht definiert ist, Operation = GetResponse.*/

                if (-1 == snmp.Operation)
                {
                    // An Operation of -1 selects the write community, as Set does, and is then
                    // replaced with GetResp. This happens before the PDU tag is built, so the tag
                    // comes from GetResp and not from -1.
                    snmp.Operation = SnmpConstants.Operation.GetResp;
                }
            }
            else
            {
                /*Set ReadCommunity*/

                len += BerEncOctetString(encPt, snmp.ReadCommunity, SnmpConstants.Syntax.OctetString);
                if (len == -1)
                    return SnmpErrors.EncodeError;
            }

            /*Add 'PDU' of 'Global Message' pt, from snmp operation.*/

            var berOperation = (byte)(0xA0 | snmp.Operation);

            // The PDU tag is 0xA0 ORed with the operation number as a byte; for example, an
            // operation of 1 gives 0xA1.
            len += BerEncTag(encPt, berOperation);
            if (len == -1)
                return SnmpErrors.EncodeError;
            /*Add 'Length' of 'PDU'.*/

            len += BerEncLen(encPt, bindsLen);
            // The PDU length written here is bindsLen from the first pass, so every field written
            // after it must match what that pass counted.
            if (len == -1)
                return SnmpErrors.EncodeError;
            /*Add 'RequestId' of 'PDU'.*/

            len += BerEncInteger(encPt, snmp.RequestId, SnmpConstants.Syntax.Integer);
            if (len == -1)
                return SnmpErrors.EncodeError;
            /*GetBulk Operation verwendet NonRepeaters und MaxRepetitions variable für error signalisierung.*/

            if (snmp.Operation == SnmpConstants.Operation.GetBulk)
            {
                /*Add 'Non Repeaters' of 'PDU'.*/

                len += BerEncInteger(encPt, snmp.NonRepeaters, SnmpConstants.Syntax.Integer);
                if (len == -1)
                    return SnmpErrors.EncodeError;

                /*Add 'Max Repetitons' of 'PDU'.*/

                len += BerEncInteger(encPt, snmp.MaxRepetitions, SnmpConstants.Syntax.Integer);
                if (len == -1)
                    return SnmpErrors.EncodeError;
            }
            else
            {
                /*Add 'Error Code' of 'PDU'.*/

                len += BerEncInteger(encPt, snmp.ErrSts, SnmpConstants.Syntax.Integer);
                if (len == -1)
                    return SnmpErrors.EncodeError;

                /*Add 'Error Index' of 'PDU'.*/

                len += BerEncInteger(encPt, snmp.ErrIdx, SnmpConstants.Syntax.Integer);
                if (len == -1)
                    return SnmpErrors.EncodeError;
            }

            /*Add 'Variable Bindings Sequence' of 'PDU'.*/

            len += BerEncTag(encPt, SnmpConstants.Syntax.Sequence);
            if (len == -1)
                return SnmpErrors.EncodeError;

            /*Add 'Variable Bindings Sequence' length.*/

            len += BerEncLen(encPt, totalBinds);
            // totalBinds is written as the bindings SEQUENCE length, and the bindings follow.
            if (len == -1)
                return SnmpErrors.EncodeError;
            /*Add all partial SEQUENCES/Variablen Binding for PDU*/

            for( var i = 0; i < snmp.GetVariableBindingsCount(); i++)
            {
                /*Add 'Sequence'.*/
                VariableBindings varBind = snmp.GetVariableBindings(i);
                // Each binding repeats the first pass: its SEQUENCE tag, the MessLen stored
                // earlier, the instance OID, then the value.
                len += BerEncTag(encPt, SnmpConstants.Syntax.Sequence);
                if (len == -1)
                    return SnmpErrors.EncodeError;

                /*Add 'Sequence' length.*/

                len += BerEncLen(encPt, varBind.MessLen);
                if (len == -1)
                    return SnmpErrors.EncodeError;

                /*Add 'Instance OID'.*/

                len += BerEncOid(encPt, varBind.InstanceOid);
                if (len == -1)
                    return SnmpErrors.EncodeError;

                /*Switch für Tag des Value Varbind durchlaufen.*/

                tag = (byte)varBind.Syntax;
                switch (tag)
                {
                    // The first pass counted only the OID in MessLen for these syntaxes, so
                    // continue moves to the next binding without writing a value.
                    case ((byte)BerTags.Ber):
                    case ((byte)BerTags.Unsigned32):
                        continue;
                    case SnmpConstants.Syntax.Integer:
                    case (byte)BerTags.Enum:
                        len += BerEncInteger(encPt, (int)varBind.IntVal, tag);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    case SnmpConstants.Syntax.Counter:
                    case SnmpConstants.Syntax.Gauge:
                    case SnmpConstants.Syntax.Timeticks:
                        len += BerEncUInteger32(encPt, (uint)varBind.IntVal, tag);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    case SnmpConstants.Syntax.Counter64:
                        len += BerEncUInteger64(encPt, (ulong)varBind.IntVal, tag);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    case SnmpConstants.Syntax.OctetString:
                    case SnmpConstants.Syntax.IpAddress:
                    case SnmpConstants.Syntax.SnmpOpaque:
                    case (byte)BerTags.BitString:
                        len += BerEncOctetString(encPt, varBind.OctetString, tag);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    case SnmpConstants.Syntax.ObjectIdentifier:
                        len += BerEncOid(encPt, varBind.ValueOid);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    case SnmpConstants.Syntax.NullTag:
                        len += BerEncNull(encPt);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                    case SnmpConstants.NoSuchInstance:
                    case SnmpConstants.NoSuchObject:
                    case SnmpConstants.EndofMibView:
                        // Exception values are written as their tag plus a zero length, the same
                        // two bytes counted for them in the first pass.
                        len += BerEncException(encPt, tag);
                        if (len == -1)
                            return SnmpErrors.EncodeError;
                        break;
                }
            }

            /*Berechnungen bestanden - gebe 0 - Done an Aufruferfunktion zurück.*/
            return SnmpErrors.NoError;
        }
    }
}

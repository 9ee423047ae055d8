/*
 * Decodes a received SNMP message, held as BER bytes, into either a caller-supplied AsyncOidData
 * list or the fields and variable bindings of an SnmpBase. BerDecode walks the fixed message
 * header field by field. Each field is a tag, then a length, then a value, read in that order by
 * BerDecTag, BerDecLen and one of the value decoders. All of them share one MemoryStream whose
 * Position is the only cursor, so each must consume exactly its bytes. BerDecode then hands the
 * remaining stream to GetInstance, which loops over the variable bindings until the stream ends. A
 * non-null AsyncOidData selects the asynchronous path, where results go to that object instead of
 * to the SnmpBase.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Library.Network.Snmp {
    /// <summary>
    ///  OID decode class
    /// </summary>
    internal class OidDecode {
        /// <summary>
        /// MIBパケットのタグ情報をデコードします。
        /// </summary>
        /// <param name="pt">パケットデータ</param>
        /// <param name="tag">タグを取得するinパッラメータ</param>
        /// <returns>=0:正常 =5:異常</returns>
        protected static int BerDecTag(MemoryStream pt, out byte tag) {
            // MemoryStream.ToArray returns a fresh copy of the whole buffer, so every helper call
            // copies the entire packet before reading a byte at Position.
            var ch = pt.ToArray();

            // The byte is rejected only when all bits of NumMask are set in it, and Position is
            // then left where it was.
            if((SnmpConstants.NumMask & ch[pt.Position]) == SnmpConstants.NumMask) {
                tag = 0;
                return OidDecodeConst.BerErrDecode;
            }
            tag = ch[pt.Position];
            // Consuming the tag byte here is what puts the length byte next for BerDecLen.
            pt.Position++;
            return SnmpErrors.NoError;
        }

        /// <summary>
        /// MIBパケットの長さ情報をデコードします。
        /// </summary>
        /// <param name="pt">パケットデータ</param>
        /// <param name="len">長さを取得するoutパッラメータ</param>
        /// <returns>=0:正常 =5:異常</returns>
        protected static int BerDecLen(MemoryStream pt, out ushort len) {
            var ch = pt.ToArray();

            len = 0;

            // With the high bit set, the low seven bits give how many length bytes follow. For
            // example, 0x82 0x01 0x2C gives 2 bytes, so len = 0x01 << 8 + 0x2C = 300, and Position
            // moves 3.
            if((ch[pt.Position] & 0x80) == 0x80) {
                var work = (byte) (ch[pt.Position] & 0x7f);
                // Only one or two length bytes are accepted, so len fits the ushort and never
                // exceeds 65535.
                if(work > 2) {
                    return OidDecodeConst.BerErrDecode;
                }
                switch(work) {
                    case 1:
                        len = ch[pt.Position + 1];
                        pt.Position = pt.Position + 2;
                        break;
                    case 2:
                        len = (ushort) ((ch[pt.Position + 1] << 8) + ch[pt.Position + 2]);
                        pt.Position = pt.Position + 3;
                        break;
                    // A count of zero (the byte 0x80) also lands here and is rejected.
                    default:
                        return OidDecodeConst.BerErrDecode;
                }
            } else {
                // In the short form the byte itself is the length, for example 0x05 is 5, and the
                // cursor moves past it before it is read back at Position - 1.
                pt.Position++;
                len = ch[pt.Position - 1];
            }

            return SnmpErrors.NoError;
        }

        /// <summary>
        /// Turns len encoded OID bytes at Position into dotted text. It reads them from the copied
        /// array by offset and moves Position only once, at the end. An empty value yields an empty
        /// string and consumes nothing.
        /// </summary>
        private static int BerDecOid(MemoryStream pt, out string oid, ushort len) {
            var ch = pt.ToArray();

            if(len == 0) {
                oid = string.Empty;
                return SnmpErrors.NoError;
            }

            // The first byte packs the first two arcs as d*40 + remainder. For example, 0x2B = 43
            // gives d = 1, so the text starts "1.3".
            var c = ch[pt.Position];
            var d = (byte)(c / 40);

            oid = d.ToString();
            oid = oid + ".";
            oid = oid + (c - d * 40);

            // Later arcs are base-128 numbers whose bytes have the high bit set except the last.
            // For example, 0x81 0x01 makes work = 1*128 on the first byte, then 128 + 1 = 129 on
            // the final byte, and ".129" is appended. With three bytes the else branch multiplies
            // the running value by 128 before adding, so earlier digits end up weighted by 128
            // squared.
            ulong work = 0;
            for(ushort i = 1; i < len; i++) {
                c = ch[pt.Position + i];
                if((c & 0x80) != 0) {
                    if(work == 0) {
                        work = work + (ulong) (c & 0x7f);
                        work = work * (128 << 0);
                    } else {
                        work = work * (128 << 0);
                        work = work + ((ulong) (c & 0x7f) * 128);
                    }
                } else {
                    work = work + c;
                    oid = oid + ".";
                    oid = oid + work;
                    work = 0;
                }
            }

            // Advancing by len only after the loop keeps the offsets above relative to the start
            // of the OID value.
            pt.Position = pt.Position + len;

            return SnmpErrors.NoError;
        }

        /// <summary>
        /// MIBパケットの文字情報をデコードします。
        /// </summary>
        /// <param name="pt">パケットデータ</param>
        /// <param name="octstr">文字列を取得するOutパッラメータ</param>
        /// <param name="len">文字列を取得するInパッラメータ</param>
        /// <returns>=0:正常 =5:異常</returns>
        protected static int BerDecString(MemoryStream pt, ref OctStr octstr, ushort len) {
            var ch = pt.ToArray();

            if(len == 0) {
                octstr.SetBuffer(0);
                octstr.SetStringWithoutBuffer(string.Empty);
                return SnmpErrors.NoError;
            }

            // SetBuffer allocates a new array in octstr. ToArray returns that same array, so the
            // BlockCopy below fills the OctStr's own buffer in place.
            octstr.SetBuffer(len);
            var pchTemp = octstr.ToArray();
            // If the packet holds fewer than len bytes past Position, BlockCopy throws. Nothing
            // here catches it, so the exception reaches the caller.
            System.Buffer.BlockCopy(ch, (int) pt.Position, pchTemp, 0, len);
            // ASCII decoding yields one character per byte, so the text has len characters. Bytes
            // above 0x7F become replacement characters in this text, while the raw bytes stay
            // intact in the buffer.
            octstr.SetStringWithoutBuffer(Encoding.ASCII.GetString(pchTemp).Substring(0, len));
            pt.Position += len;
            return SnmpErrors.NoError;
        }

        /// <summary>
        /// パケットから符合なしの整数をデコードします。
        /// </summary>
        /// <param name="pt">パケットデータ</param>
        /// <param name="integer">数値を取得するoutパッラメータ</param>
        /// <param name="len">数値情報の長さInパッラメータ</param>
        /// <returns>=0:正常 =5:異常</returns>
        protected static int BerDecUInteger32(MemoryStream pt, out uint integer, ushort len) {
            var ch = pt.ToArray();

            integer = 0;

            // Up to five bytes are allowed because an unsigned 32-bit value with its top bit set
            // is sent with a leading zero byte.
            if(len > 5) {
                return OidDecodeConst.BerErrDecode;
            }

            // Bytes are combined big-endian. For example, len 2 with 0x01 0x00 gives 256. A len of
            // 0 matches no case, leaves integer at 0 and consumes nothing.
            switch(len) {
                case 1:
                    integer = ch[pt.Position];
                    break;
                case 2:
                    integer = (uint) ch[pt.Position] << 8;
                    integer = integer | ch[pt.Position + 1];
                    break;
                case 3:
                    integer = (uint) ch[pt.Position] << 16;
                    integer = integer | (uint) ch[pt.Position + 1] << 8;
                    integer = integer | ch[pt.Position + 2];
                    break;
                case 4:
                    integer = (uint) ch[pt.Position] << 24;
                    integer = integer | (uint) ch[pt.Position + 1] << 16;
                    integer = integer | (uint) ch[pt.Position + 2] << 8;
                    integer = integer | ch[pt.Position + 3];
                    break;
                // The first of the five bytes is skipped, so 0x00 0xFF 0xFF 0xFF 0xFF gives
                // 4294967295.
                case 5:
                    integer = (uint) ch[pt.Position + 1] << 24;
                    integer = integer | (uint) ch[pt.Position + 2] << 16;
                    integer = integer | (uint) ch[pt.Position + 3] << 8;
                    integer = integer | ch[pt.Position + 4];
                    break;
            }

            pt.Position = pt.Position + len;

            return SnmpErrors.NoError;
        }

        /// <summary>
        /// Same layout as BerDecUInteger32, but the result is a signed two's-complement value.
        /// Lengths 1 to 3 are sign-extended from their top bit.
        /// </summary>
        private static int BerDecInteger32(MemoryStream pt, out int integer, ushort len) {
            var ch = pt.ToArray();

            integer = 0;

            if(len > 5) {
                return OidDecodeConst.BerErrDecode;
            }

            switch(len) {
                case 1:
                    integer = ch[pt.Position];
                    // For example, the single byte 0xFF reads as 255. Bit 7 is set, so the upper
                    // 24 bits are filled and the result is -1.
                    if((integer & 0x00000080) != 0) {
                        integer = integer | unchecked((int) 0xffffff00);
                    }
                    break;

                case 2:
                    integer = ch[pt.Position] << 8;
                    integer = integer | ch[pt.Position + 1];
                    if((integer & 0x00008000) != 0) {
                        integer = integer | unchecked((int) 0xffff0000);
                    }
                    break;

                case 3:
                    integer = ch[pt.Position] << 16;
                    integer = integer | ch[pt.Position + 1] << 8;
                    integer = integer | ch[pt.Position + 2];
                    if((integer & 0x00800000) != 0) {
                        integer = integer | unchecked((int) 0xff000000);
                    }
                    break;

                // With four bytes, the shift into bit 31 sets the sign of the int directly, so no
                // extension is needed.
                case 4:
                    integer = ch[pt.Position] << 24;
                    integer = integer | ch[pt.Position + 1] << 16;
                    integer = integer | ch[pt.Position + 2] << 8;
                    integer = integer | ch[pt.Position + 3];
                    break;

                case 5:
                    integer = ch[pt.Position + 1] << 24;
                    integer = integer | ch[pt.Position + 2] << 16;
                    integer = integer | ch[pt.Position + 3] << 8;
                    integer = integer | ch[pt.Position + 4];
                    break;
            }

            pt.Position = pt.Position + len;

            return SnmpErrors.NoError;
        }

        /// <summary>
        /// Accumulates len bytes big-endian into a ulong, for example 0x01 0x00 gives 256. Unlike
        /// the 32-bit decoders, this one has no length limit.
        /// </summary>
        private static int BerDecUInteger64(MemoryStream pt, out ulong integer, ushort len) {
            var ch = pt.ToArray();

            integer = 0;
            for(var i = 0; i < len; i++) {
                integer = integer | (ulong) ch[pt.Position + i] << 8 * (len - i - 1);
            }
            pt.Position = pt.Position + len;

            return SnmpErrors.NoError;
        }

        /// <summary>
        /// BERデコード
        /// </summary>
        /// <param name="snmp">SNMPデータ</param>
        /// <param name="data">OIDデータを保持したoutパラメータ</param>
        /// <param name="pt">バイナリデータ</param>
        /// <returns>0:正常 5;異常</returns>
        public static int BerDecode(SnmpBase snmp, AsyncOidData data, byte[] pt) {
            // The stream reads directly over the caller's array, and Position starts at 0.
            var st = new MemoryStream(pt);
            var isAsync = data != null;

            try {
                byte tag;

                // データ長のチェック
                if(BerDecTag(st, out tag) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(tag != SnmpConstants.Syntax.Sequence) {
                    return OidDecodeConst.BerErrDecode;
                }
                ushort len;
                // The outer sequence length is read only to move the cursor. Decoding later stops
                // at the end of the stream, not at this length.
                if(BerDecLen(st, out len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }

                // バージョン取得
                if(BerDecTag(st, out tag) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(tag != SnmpConstants.Syntax.Integer) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(BerDecLen(st, out len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(BerDecUInteger32(st, out var work, len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                snmp.Ver = (int) work;
                // For version 3 the whole array is passed on from its start, and nothing more is
                // parsed here.
                if(snmp.Ver == SnmpConstants.Version.V3) {
                    return OidDecodeV3.BerDecodeV3(snmp, data, pt);
                }

                // コミュニティ取得
                if(BerDecTag(st, out tag) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(tag != SnmpConstants.Syntax.OctetString) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(BerDecLen(st, out len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }

                // The community text must be read before the operation tag. Only that tag decides
                // whether it is stored as the read or the write community.
                OctStr octstr = new OctStr();
                if(BerDecString(st, ref octstr, len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }

                // オペレーション取得
                if(BerDecTag(st, out tag) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                // The PDU tag's bits that fall inside NumMask are kept as the operation code that
                // the checks below compare against.
                snmp.RcvOperation = tag & SnmpConstants.NumMask;
                if(BerDecLen(st, out len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(SnmpConstants.Operation.Set == snmp.RcvOperation) {
                    snmp.RcvWriteCommunity = octstr.GetString();
                } else {
                    snmp.RcvReadCommunity = octstr.GetString();
                }

                // IDの取得
                if(BerDecTag(st, out tag) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(tag != SnmpConstants.Syntax.Integer) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(BerDecLen(st, out len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(BerDecUInteger32(st, out work, len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                snmp.RcvRequestId = (int) work;

                // エラーステータスの取得
                if(BerDecTag(st, out tag) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(tag != SnmpConstants.Syntax.Integer) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(BerDecLen(st, out len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(BerDecUInteger32(st, out work, len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }

                // In a GetBulk PDU this slot holds non-repeaters rather than an error status.
                // Likewise, the next slot holds max-repetitions rather than an error index.
                if(snmp.RcvOperation == SnmpConstants.Operation.GetBulk) {
                    snmp.RcvNonRepeaters = (int) work;
                }
                else {
                    if(isAsync) {
                        data.ErrSts = (int) work;
                    } else {
                        snmp.ErrSts = (int) work;
                    }
                    // The result is compared against snmp.ErrSts in both modes. When it equals
                    // NoSuchName, decoding ends with the error code before the variable bindings
                    // are read.
                    if(snmp.ErrSts == SnmpConstants.ErrorStatus.NoSuchName) {
                        return OidDecodeConst.BerErrDecode;
                    }
                }

                // エラーインデックスの取得
                if(BerDecTag(st, out tag) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(tag != SnmpConstants.Syntax.Integer) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(BerDecLen(st, out len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(BerDecUInteger32(st, out work, len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }

                if(snmp.RcvOperation == SnmpConstants.Operation.GetBulk) {
                    snmp.RcvMaxRepetitions = (int) work;
                }
                else {
                    if(isAsync) {
                        data.ErrIdx = (int) work;
                    } else {
                        snmp.ErrIdx = (int) work;
                    }
                }

                // バインド変数上位シーケンス取得
                if(BerDecTag(st, out tag) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(tag != SnmpConstants.Syntax.Sequence) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(BerDecLen(st, out len) != SnmpErrors.NoError) {
                    return OidDecodeConst.BerErrDecode;
                }

                // バインド変数処理
                var res = GetInstance(snmp, data, st);

                // GetInstance returns -1 on any malformed binding, otherwise the number of
                // bindings it read.
                if(res == -1) {
                    return OidDecodeConst.BerErrDecode;
                }
                if(!isAsync) {
                    snmp.RcvVariableBindingsCount = res;
                }
            } catch(System.Exception) {
                // Any exception thrown while decoding becomes the decode error code rather than
                // propagating. This includes reads past the end of a truncated packet, a short
                // string copy, and int.Parse failing on an empty OID in the OidData.Oid setter.
                return OidDecodeConst.BerErrDecode;
            }
            return SnmpErrors.NoError;
        }

        /// <summary>
        /// OIDデータを取得する
        /// </summary>
        /// <param name="snmp">SNMP</param>
        /// <param name="data">OIDデータ</param>
        /// <param name="st">パケットデータ</param>
        /// <returns>読み込んだバインド変数の数 -1:異常</returns>
        protected static int GetInstance(SnmpBase snmp, AsyncOidData data, MemoryStream st) {
            // Reads variable bindings until the stream ends, and returns how many it read. Each
            // binding is a sequence holding an OID followed by a tagged value. Asynchronous
            // results are appended as OidData to data. Otherwise they are written into
            // VariableBindings objects owned by snmp.
            var i = 0;
            var isAsync = data != null; // trueは非同期
            bool manageFlag = false;
            List<VariableBindings> bindings = null;

            // Only for GetResp and Report are the bindings already sent reused, so each answer
            // lands on the request entry it replies to.
            if(snmp.RcvOperation == SnmpConstants.Operation.GetResp || snmp.RcvOperation == SnmpConstants.Operation.Report) {
                bindings = snmp.GetSendVariableBindingsAll();
            }

            while(st.Position < st.Length) {
                var childData = new OidData();
                VariableBindings varBinding;
                // The i-th received binding is matched to the i-th sent one purely by position.
                // Once the received count passes the sent count, manageFlag stays true for every
                // later binding, and those new objects are registered through
                // SetVariableBindingsDirect.
                if(bindings != null && i + 1 <= bindings.Count) {
                    varBinding = bindings[i];
                }
                else {
                    varBinding = new VariableBindings();
                    manageFlag = true;
                }

                byte tag;

                // 大きさチェック
                if(BerDecTag(st, out tag) != SnmpErrors.NoError) {
                    return -1;
                }
                if(tag != SnmpConstants.Syntax.Sequence) {
                    return -1;
                }
                ushort len;
                if(BerDecLen(st, out len) != SnmpErrors.NoError) {
                    return -1;
                }

                // OID取得
                if(BerDecTag(st, out tag) != SnmpErrors.NoError) {
                    return -1;
                }
                if(tag != SnmpConstants.Syntax.ObjectIdentifier) {
                    return -1;
                }
                if(BerDecLen(st, out len) != SnmpErrors.NoError) {
                    return -1;
                }

                if(BerDecOid(st, out var oid, len) != SnmpErrors.NoError
                ) {
                    return -1;
                }
                // The OID goes to the new OidData in asynchronous mode, and to the matched or new
                // binding otherwise.
                if(isAsync) {
                    childData.Oid = oid;
                }
                else { 
                    varBinding.RcvInstanceOid = oid; 
                }

                // タグのチェック
                if(BerDecTag(st, out tag) != SnmpErrors.NoError) {
                    return -1;
                }
                if(isAsync) {
                    childData.Syntax = tag;
                }
                else {
                    varBinding.RcvSyntax = tag;
                }

                // サイズ取得
                if(BerDecLen(st, out len) != SnmpErrors.NoError) {
                    return -1;
                }

                // Each case consumes exactly len value bytes, which leaves the cursor on the next
                // binding's sequence tag.
                switch(tag) {
                    case SnmpConstants.Syntax.Boolean:
                    case SnmpConstants.Syntax.Integer:
                        // Boolean values share the signed integer decoder, so for example a single
                        // byte 0x01 is stored as the int 1.
                        if(BerDecInteger32(st, out int intValue, len) != SnmpErrors.NoError) {
                            return -1;
                        }
                        if(isAsync) {
                            childData.IntValue = intValue; // Int32
                            data.Add(childData);
                        } else {
                            varBinding.RcvIntVal = intValue; // Int32
                            if(manageFlag) snmp.SetVariableBindingsDirect(varBinding);
                        }
                        break;

                    case SnmpConstants.Syntax.Counter:
                    case SnmpConstants.Syntax.Gauge:
                    case SnmpConstants.Syntax.Timeticks:
                        if(BerDecUInteger32(st, out var uintValue, len) != SnmpErrors.NoError) {
                            return -1;
                        }
                        if(isAsync) {
                            childData.IntValue = uintValue; // uint32
                            data.Add(childData);
                        } else {
                            varBinding.RcvIntVal = uintValue; // uint32
                            if(manageFlag) snmp.SetVariableBindingsDirect(varBinding);
                        }
                        break;

                    case SnmpConstants.Syntax.Counter64:
                        if(BerDecUInteger64(st, out ulong ulongValue, len) != SnmpErrors.NoError) {
                            return -1;
                        }
                        if(isAsync) {
                            childData.IntValue = ulongValue; // uint64
                            data.Add(childData);
                        } else {
                            varBinding.RcvIntVal = ulongValue; // uint64
                            if(manageFlag) snmp.SetVariableBindingsDirect(varBinding);
                        }
                        break;

                    case SnmpConstants.Syntax.OctetString:
                    case SnmpConstants.Syntax.IpAddress:
                    case SnmpConstants.Syntax.SnmpOpaque:
                        // The string is decoded into the binding's RcvOctetString even in
                        // asynchronous mode. Size, text and bytes are then copied from that OctStr
                        // into the OidData.
                        if(BerDecString(st, ref varBinding.RcvOctetString, len) !=
                           SnmpErrors.NoError) {
                            return -1;
                        }
                        if(isAsync) {
                            childData.Size = varBinding.RcvOctetString.Length;
                            childData.Ostring = varBinding.RcvOctetString.GetString();
                            childData.OstringByte = varBinding.RcvOctetString.ToArray();
                            data.Add(childData);
                        } else {
                            if(manageFlag) snmp.SetVariableBindingsDirect(varBinding);
                        }
                        break;

                    // A value that is itself an OID is decoded the same way as the binding name.
                    // In asynchronous mode its dotted text is stored as Ostring, with Size set to
                    // the character count.
                    case SnmpConstants.Syntax.ObjectIdentifier:
                        if(BerDecOid(st, out oid, len) != SnmpErrors.NoError) {
                            return -1;
                        }
                        if(isAsync) {
                            childData.Ostring = oid;
                            childData.Size = childData.Ostring.Length;
                            data.Add(childData);
                        } else {
                            varBinding.RcvValueOid = oid;
                            if(manageFlag) snmp.SetVariableBindingsDirect(varBinding);
                        }
                        break;

                    case SnmpConstants.Syntax.NullTag:
                        if(isAsync) {
                            data.Add(childData);
                        } else {
                            if(manageFlag) snmp.SetVariableBindingsDirect(varBinding);
                        }
                        break;

                    // For these exception markers, as for NullTag, there is no value to store. The
                    // entry is still added, so the positions of the results keep matching the
                    // request.
                    case SnmpConstants.NoSuchObject:
                    case SnmpConstants.NoSuchInstance:
                    case SnmpConstants.EndofMibView:
                        if(isAsync) {
                            data.Add(childData);
                        } else {
                            if(manageFlag) snmp.SetVariableBindingsDirect(varBinding);
                        }
                        break;
                }
                // The counter advances for each binding read, whatever its value type, and it
                // indexes the next sent binding.
                i++;
            }

            // In synchronous mode the count is also stored on snmp. BerDecode stores the same
            // returned value again.
            if(!isAsync) {
                snmp.RcvVariableBindingsCount = i;
            }
            return i;
        }
    }
}

/*
 * Decodes one SNMPv3 response held in a byte array by reading its BER tag, length and value fields
 * in a fixed order and rejecting the message at the first tag that doesn't match. Header and
 * security values are stored on the SnmpBase object as they are read. When the message carries a
 * 12-byte authentication value, an HMAC is recomputed and compared with it. When the privacy flag
 * is set, decrypt_scoped_pdu decrypts the scoped PDU with the privacy parameters, engine boots and
 * engine time already stored on the same object, so those fields must be decoded before it runs.
 * The variable bindings are then passed to GetInstance, and every failure or exception ends as an
 * error status.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Net;

namespace Library.Network.Snmp
{
    /// <summary>
    /// Holds only static methods, and reaches the BerDec* readers and GetInstance through its base
    /// OidDecode.
    /// </summary>
    class OidDecodeV3 : OidDecode
    {
        #region BerDecodeV3
        /// <summary>berデコードv3<br/>
        /// SNMPv3応答メッセージをデコードする <br/></summary>
        /// <param name="snmp">SNMPオブジェクト</param>
        /// <param name="datas">非同期データ</param>
        /// <param name="pt">受信データ</param>
        /// <returns>ステータス</returns>
        public static int BerDecodeV3(SnmpBase snmp, AsyncOidData datas, byte[] pt)
        {
            // Reads directly over the received buffer, so a stream position is also the byte
            // offset into pt, which the HMAC check relies on.
            MemoryStream snmpStream = new MemoryStream(pt);
            // Receives the decrypted scoped PDU; it stays empty unless the privacy flag is set.
            MemoryStream unencScopedPduStream = new MemoryStream();
            // One OctStr is reused for every string field, and each BerDecString call fills it
            // again before it is read.
            OctStr octStr = new OctStr();
            // With async data, error status and error index go into datas; otherwise they go into
            // the shared snmp object.
            bool isAsync = (datas != null);
            try
            {
                // The tag and length are reused for every field, and the length, a ushort, limits
                // each decoded length to 65535.
                byte tag;
                ushort len;

                // This is the outer message SEQUENCE. Its length is read only to move past the
                // header; later fields are not checked against it.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | Snmpv3Constants.SnmpV3AsnConstructor | Snmpv3Constants.SnmpV3AsnSequence)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;

                // This is the message version INTEGER, read to move the stream forward to the
                // header data.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.Integer)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                uint ver;
                if (BerDecUInteger32(snmpStream, out ver, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;

                // Opens the header-data SEQUENCE that holds message ID, max size, flags and
                // security model.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | Snmpv3Constants.SnmpV3AsnConstructor | Snmpv3Constants.SnmpV3AsnSequence)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;

                // The message ID is saved on snmp as a signed int, cast from the unsigned decoded
                // value.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.Integer)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                uint msgid;
                if (BerDecUInteger32(snmpStream, out msgid, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                snmp.RcvV3GlobalDataMsgid = (int)msgid;

                // Max message size is read so that the stream moves on to the flags.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.Integer)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                uint maxSize;
                if (BerDecUInteger32(snmpStream, out maxSize, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;

                // The flags OCTET STRING. Only its first byte is kept, and that byte drives both
                // the authentication check and the decryption branch below.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.OctetString)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecString(snmpStream, ref octStr, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                byte flag = octStr.ToArray()[0];
                snmp.RcvV3GlobalDataMsgFlag = flag;

                // The security model number is stored as received.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.Integer)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                uint secModel;
                if (BerDecUInteger32(snmpStream, out secModel, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                snmp.RcvV3GlobalDataSecurityModel = (int)secModel;

                // The security parameters come wrapped in an OCTET STRING whose contents are a BER
                // SEQUENCE. Only the wrapper header is consumed, and parsing then continues inside
                // it.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.OctetString)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;

                // Opens the inner security SEQUENCE: engine ID, boots, time, user name,
                // authentication and privacy parameters.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | Snmpv3Constants.SnmpV3AsnConstructor | Snmpv3Constants.SnmpV3AsnSequence)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;

                // The engine ID is copied into the existing RcvV3AuthEngineId array. If len is
                // larger than that array, Buffer.BlockCopy throws and the outer catch returns an
                // error.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.OctetString)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecString(snmpStream, ref octStr, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                Buffer.BlockCopy(octStr.ToArray(), 0, snmp.RcvV3AuthEngineId, 0, len);

                // Engine boots is stored because the AES branches of decrypt_scoped_pdu build
                // their IV from it.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.Integer)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                uint boots;
                if (BerDecUInteger32(snmpStream, out boots, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                snmp.RcvV3AuthEngineBoots = (int)boots;

                // Engine time is likewise part of the AES IV.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.Integer)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                uint time;
                if (BerDecUInteger32(snmpStream, out time, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                snmp.RcvV3AuthEngineTime = (int)time;

                // The user name is stored as a string converted by OctStr.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.OctetString)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecString(snmpStream, ref octStr, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                snmp.RcvV3UserName = octStr.GetString();

                // Reads the authentication parameters. Only a 12-byte value triggers verification.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.OctetString)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecString(snmpStream, ref octStr, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                // A 12-byte value is checked. Any other length is accepted only when neither the
                // auth nor the priv flag is set.
                if (len == 12)
                {
                    // Keeps the received 12 bytes so they can be compared after the HMAC is
                    // recomputed.
                    Buffer.BlockCopy(octStr.ToArray(), 0, snmp.RcvV3AuthParameters, 0, 12);
                    // The HMAC is computed over a copy of the whole message with the
                    // authentication field zeroed. The copy keeps pt itself unchanged.
                    var senddata = new byte[pt.Length];
                    var zero = new byte[12];
                    Buffer.BlockCopy(pt, 0, senddata, 0, pt.Length);
                    // After the value is read, the position is just past it, so the 12 bytes end
                    // there. Example: position 70 means offsets 58 to 69 are zeroed.
                    Buffer.BlockCopy(zero, 0, senddata, (int)(snmpStream.Position) - 12, zero.Length);
                    // Computes the HMAC from the received flags and the configured auth protocol.
                    // The next line compares snmp.V3AuthParameters with the received bytes.
                    V3Util.GenerateHmac(snmp.RcvV3GlobalDataMsgFlag, snmp.V3AuthProto, senddata, snmp);
                    // Any byte that differs rejects the whole message before the PDU is parsed.
                    if (!snmp.V3AuthParameters.SequenceEqual(snmp.RcvV3AuthParameters))
                    {
                        return (int)SNMPSTS.SNMPSTS_ERROR;
                    }
                }
                else if ((flag & (Snmpv3Constants.SnmpV3AuthFlag | Snmpv3Constants.SnmpV3PrivFlag)) != 0)
                {
                    // authFlag(0x01)またはprivFlagが立っている場合は認証パラメータが必須
                    return (int)SNMPSTS.SNMPSTS_ERROR;
                }

                // Reads the privacy parameters, which are the salt used by decrypt_scoped_pdu.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.OctetString)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecString(snmpStream, ref octStr, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                // Only an 8-byte value is stored. With any other length, RcvV3PrivacyParameters
                // keeps whatever it held before.
                if (len == 8)
                {
                    Buffer.BlockCopy(octStr.ToArray(), 0, snmp.RcvV3PrivacyParameters, 0, 8);
                }

                // With the privacy flag set, the scoped PDU is an encrypted OCTET STRING that must
                // be decrypted before the parsing below can read it.
                if ((flag & Snmpv3Constants.SnmpV3PrivFlag) != 0)
                {
                    if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                    if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.OctetString)) return (int)SNMPSTS.SNMPSTS_ERROR;
                    if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                    // Decrypts everything from the current position to the end of the received
                    // buffer, so any bytes after the encrypted field are included.
                    decrypt_scoped_pdu(snmpStream, unencScopedPduStream, snmp);
                    // Swaps in a stream over the plaintext at position 0, so that the same parsing
                    // code handles both encrypted and plain messages from here on.
                    snmpStream.Close();
                    snmpStream = new MemoryStream();
                    snmpStream.Write(unencScopedPduStream.ToArray(), 0, (int)unencScopedPduStream.Length);
                    snmpStream.Position = 0;
                }

                // Opens the scoped PDU SEQUENCE.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | Snmpv3Constants.SnmpV3AsnConstructor | Snmpv3Constants.SnmpV3AsnSequence)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                // Trims the stream to the end of the scoped PDU, so bytes beyond it, such as
                // decryption padding, are never read as variable bindings.
                snmpStream.SetLength(snmpStream.Position + len);

                // The context engine ID is copied into an existing array, and the same length
                // limit applies as for the engine ID.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.OctetString)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecString(snmpStream, ref octStr, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                Buffer.BlockCopy(octStr.ToArray(), 0, snmp.RcvV3ContextEngineId, 0, len);

                // Stores the context name as a string.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.OctetString)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecString(snmpStream, ref octStr, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                snmp.RcvV3ContextName = octStr.GetString();

                // The PDU type tag is not checked against a fixed value. Its number bits are
                // stored as the received operation and decide how the next two integers are read.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                snmp.RcvOperation = tag & SnmpConstants.NumMask;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;

                // Stores the request ID, which lets callers match the response to its request.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.Integer)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                uint reqid;
                if (BerDecUInteger32(snmpStream, out reqid, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                snmp.RcvRequestId = (int)reqid;

                // For GetBulk this field is non-repeaters; for every other operation it is the
                // error status.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.Integer)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                uint errsts;
                if (BerDecUInteger32(snmpStream, out errsts, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (snmp.RcvOperation == SnmpConstants.Operation.GetBulk)
                {
                    snmp.RcvNonRepeaters = (int)errsts;
                }
                else
                {
                    // The error status goes to the async data or to the snmp object, following
                    // isAsync.
                    if (isAsync)
                    {
                        datas.ErrSts = (int)errsts;
                    }
                    else
                    {
                        snmp.ErrSts = (int)errsts;
                    }
                    // A genErr status stops decoding, so no variable bindings are read.
                    if (snmp.ErrSts == SnmpConstants.ErrorStatus.GenErr)
                    {
                        return (int)SNMPSTS.SNMPSTS_ERROR;
                    }
                }

                // For GetBulk this field is max-repetitions; otherwise it is the error index,
                // stored in the same way as the status.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | SnmpConstants.AsnPrimitive | SnmpConstants.Syntax.Integer)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                uint erridx;
                if (BerDecUInteger32(snmpStream, out erridx, len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (snmp.RcvOperation == SnmpConstants.Operation.GetBulk)
                {
                    snmp.RcvMaxRepetitions = (int)erridx;
                }
                else
                {
                    if (isAsync)
                    {
                        datas.ErrIdx = (int)erridx;
                    }
                    else
                    {
                        snmp.ErrIdx = (int)erridx;
                    }

                }

                // Opens the variable-binding list SEQUENCE. GetInstance reads the bindings from
                // here to the trimmed end of the stream.
                if (BerDecTag(snmpStream, out tag) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (tag != (SnmpConstants.Uniclass | Snmpv3Constants.SnmpV3AsnConstructor | Snmpv3Constants.SnmpV3AsnSequence)) return (int)SNMPSTS.SNMPSTS_ERROR;
                if (BerDecLen(snmpStream, out len) != 0) return (int)SNMPSTS.SNMPSTS_ERROR;


                // GetInstance returns the number of bindings decoded, or -1 on failure.
                int rcvVariableBindingsCount = GetInstance(snmp, datas, snmpStream);
                if (rcvVariableBindingsCount == -1) return (int)SNMPSTS.SNMPSTS_ERROR;
                // Only a synchronous call stores the count on snmp; async results stay in datas.
                if (!isAsync)
                {
                    snmp.RcvVariableBindingsCount = rcvVariableBindingsCount;
                }
                return SnmpErrors.NoError;
            }
            catch (Exception)
            {
                // Any exception, including a BlockCopy or crypto error from the steps above,
                // becomes the same error status as a failed tag check.
                return (int)SNMPSTS.SNMPSTS_ERROR;
            }
        }
        #endregion
        /// <summary>decrypt_scoped_pdu<br/>
        /// 暗号化されたscopedPDUを復号する <br/></summary>
        /// <param name="encPdu">暗号化されたPDU</param>
        /// <param name="unencPdu">復号されたPDU</param>
        /// <param name="snmp">SNMPオブジェクト</param>
        #region decrypt_scoped_pdu
        private static void decrypt_scoped_pdu(MemoryStream encPdu, MemoryStream unencPdu, SnmpBase snmp)
        {
            // The branch is chosen by the locally configured privacy protocol, not by anything in
            // the message. If no branch matches, nothing is written to unencPdu.
            if (snmp.V3PrivacyProto == Snmpv3Constants.EncryptProtocol.SnmpDesProtocol)
            {
                int i;
                byte[] iv = new byte[8];
                byte[] des_key = new byte[8];
                byte[] privKey = new byte[32];

                // Fills a 32-byte buffer with the privacy key. Each branch takes its key and, for
                // DES variants, its IV material from fixed parts of it.
                V3Util.UsmGetKey(ref privKey, Snmpv3Constants.SnmpPrivKey, snmp);

                // The DES key is the first 8 key bytes.
                Buffer.BlockCopy(privKey, 0, des_key, 0, 8);
                // The IV is key bytes 8 to 15 XORed with the 8-byte salt. Example: salt byte 0x0F
                // with key byte 0xF0 gives IV byte 0xFF.
                for (i = 0; i < 8; i++)
                {
                    iv[i] = (byte)(snmp.RcvV3PrivacyParameters[i] ^ privKey[8 + i]);
                }

                // No mode is set, so the provider's default CBC mode applies.
                DESCryptoServiceProvider cryptoDES = new DESCryptoServiceProvider();
                cryptoDES.Key = des_key;
                cryptoDES.IV = iv;
                cryptoDES.Padding = PaddingMode.None;
                // The ciphertext is everything from the stream position to its end.
                byte[] buff = new byte[encPdu.Length - encPdu.Position];
                Buffer.BlockCopy(encPdu.ToArray(), (int)(encPdu.Position), buff, 0, (int)(encPdu.Length - encPdu.Position));
                ICryptoTransform ct = cryptoDES.CreateDecryptor();
                try
                {
                    // This first attempt runs without padding removal, so every decrypted byte is
                    // written.
                    var buffTemp = ct.TransformFinalBlock(buff, 0, buff.Length);
                    unencPdu.Write(buffTemp, 0, buffTemp.Length);
                }
                catch (Exception)
                {
                    // If the first decrypt throws, it is retried once with zero padding, and an
                    // exception from the retry propagates to BerDecodeV3's catch.
                    cryptoDES.Padding = PaddingMode.Zeros;
                    ICryptoTransform ct2 = cryptoDES.CreateDecryptor();
                    var buffTemp = ct2.TransformFinalBlock(buff, 0, buff.Length);
                    unencPdu.Write(buffTemp, 0, buffTemp.Length);
                    ct2.Dispose();
                }
                ct.Dispose();

            }
            else if (snmp.V3PrivacyProto == Snmpv3Constants.EncryptProtocol.SnmpAesProtocol)
            {
                byte[] iv = new byte[16];
                long encLen = encPdu.Length - encPdu.Position;
                // The IV is boots as 4 big-endian bytes, then time as 4 big-endian bytes, then the
                // 8-byte salt. HostToNetworkOrder plus GetBytes gives big-endian order on any
                // host; for example, boots 5 becomes 00 00 00 05.
                byte[] buffUInt = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(snmp.RcvV3AuthEngineBoots));
                Buffer.BlockCopy(buffUInt, 0, iv, 0, 4);
                buffUInt = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(snmp.RcvV3AuthEngineTime));
                Buffer.BlockCopy(buffUInt, 0, iv, 4, 4);
                Buffer.BlockCopy(snmp.RcvV3PrivacyParameters, 0, iv, 8, 8);
                byte[] privKey = new byte[32];
                V3Util.UsmGetKey(ref privKey, Snmpv3Constants.SnmpPrivKey, snmp);
                byte[] aes_key = new byte[16];
                // AES-128 takes the first 16 key bytes.
                Buffer.BlockCopy(privKey, 0, aes_key, 0, 16);
                RijndaelManaged aes = new RijndaelManaged();
                aes.IV = iv;
                aes.Key = aes_key;
                // CFB mode with the IV built from boots, time and salt.
                aes.Mode = CipherMode.CFB;
                aes.Padding = PaddingMode.Zeros;
                // The ciphertext is padded up to whole 16-byte blocks. Example: 37 bytes has
                // remainder 5, so the buffer is 48 bytes with 11 trailing zeros.
                int remainder = (int)(encLen % 16);
                byte[] pltxt = remainder == 0 ? new byte[encLen] : new byte[encLen + 16 - remainder];
                Buffer.BlockCopy(encPdu.ToArray(), (int)(encPdu.Position), pltxt, 0, (int)(encPdu.Length - encPdu.Position));

                if (remainder != 0)
                {
                    for (int j = 0; j < (16 - remainder); j++)
                    {
                        pltxt[encLen + j] = 0;
                    }
                }
                else
                {
                    // When the length is already a multiple of 16, nothing is added, so padding is
                    // turned off.
                    aes.Padding = PaddingMode.None;
                }
                using (ICryptoTransform ctd = aes.CreateDecryptor())
                {
                    var buff = ctd.TransformFinalBlock(pltxt, 0, pltxt.Length);
                    // Only the first encLen bytes are written, which drops the plaintext of the
                    // added zeros. Example: 37 of the 48 decrypted bytes are written.
                    unencPdu.Write(buff, 0, (int)encLen);
                }
            }
            else if (snmp.V3PrivacyProto == Snmpv3Constants.EncryptProtocol.SnmpAes192Protocol)
            {
                byte[] iv = new byte[16];
                long encLen = encPdu.Length - encPdu.Position;
                // The IV is built the same way as in the AES-128 branch.
                byte[] buffUInt = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(snmp.RcvV3AuthEngineBoots));
                Buffer.BlockCopy(buffUInt, 0, iv, 0, 4);
                buffUInt = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(snmp.RcvV3AuthEngineTime));
                Buffer.BlockCopy(buffUInt, 0, iv, 4, 4);
                Buffer.BlockCopy(snmp.RcvV3PrivacyParameters, 0, iv, 8, 8);
                byte[] privKey = new byte[32];
                V3Util.UsmGetKey(ref privKey, Snmpv3Constants.SnmpPrivKey, snmp);
                byte[] aes_key = new byte[24];
                // AES-192 takes the first 24 key bytes. The padding and truncation steps match the
                // AES-128 branch.
                Buffer.BlockCopy(privKey, 0, aes_key, 0, 24);
                RijndaelManaged aes = new RijndaelManaged();
                aes.IV = iv;
                aes.Key = aes_key;
                aes.Mode = CipherMode.CFB;
                aes.Padding = PaddingMode.Zeros;
                int remainder = (int)(encLen % 16);
                byte[] pltxt = remainder == 0 ? new byte[encLen] : new byte[encLen + 16 - remainder];
                Buffer.BlockCopy(encPdu.ToArray(), (int)(encPdu.Position), pltxt, 0, (int)(encPdu.Length - encPdu.Position));

                if (remainder != 0)
                {
                    for (int j = 0; j < (16 - remainder); j++)
                    {
                        pltxt[encLen + j] = 0;
                    }
                }
                else
                {
                    aes.Padding = PaddingMode.None;
                }
                using (ICryptoTransform ctd = aes.CreateDecryptor())
                {
                    var buff = ctd.TransformFinalBlock(pltxt, 0, pltxt.Length);
                    // Only the original ciphertext length is written, as in the AES-128 branch.
                    unencPdu.Write(buff, 0, (int)encLen);
                }
            }
            else if (snmp.V3PrivacyProto == Snmpv3Constants.EncryptProtocol.SnmpAes256Protocol)
            {
                byte[] iv = new byte[16];
                long encLen = encPdu.Length - encPdu.Position;
                // The IV is built as in the other AES branches.
                byte[] buffUInt = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(snmp.RcvV3AuthEngineBoots));
                Buffer.BlockCopy(buffUInt, 0, iv, 0, 4);
                buffUInt = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(snmp.RcvV3AuthEngineTime));
                Buffer.BlockCopy(buffUInt, 0, iv, 4, 4);
                Buffer.BlockCopy(snmp.RcvV3PrivacyParameters, 0, iv, 8, 8);
                byte[] privKey = new byte[32];
                V3Util.UsmGetKey(ref privKey, Snmpv3Constants.SnmpPrivKey, snmp);
                byte[] aes_key = new byte[32];
                // AES-256 uses all 32 key bytes.
                Buffer.BlockCopy(privKey, 0, aes_key, 0, 32);
                RijndaelManaged aes = new RijndaelManaged();
                aes.IV = iv;
                aes.Key = aes_key;
                aes.Mode = CipherMode.CFB;
                aes.Padding = PaddingMode.Zeros;
                int remainder = (int)(encLen % 16);
                byte[] pltxt = remainder == 0 ? new byte[encLen] : new byte[encLen + 16 - remainder];
                Buffer.BlockCopy(encPdu.ToArray(), (int)(encPdu.Position), pltxt, 0, (int)(encPdu.Length - encPdu.Position));

                if (remainder != 0)
                {
                    for (int j = 0; j < (16 - remainder); j++)
                    {
                        pltxt[encLen + j] = 0;
                    }
                }
                else
                {
                    aes.Padding = PaddingMode.None;
                }
                using (ICryptoTransform ctd = aes.CreateDecryptor())
                {
                    var buff = ctd.TransformFinalBlock(pltxt, 0, pltxt.Length);
                    // Only the original ciphertext length is written, as in the other AES
                    // branches.
                    unencPdu.Write(buff, 0, (int)encLen);
                }
            }
            else if (snmp.V3PrivacyProto == Snmpv3Constants.EncryptProtocol.SnmpTripleDesProtocol)
            {
                int i;
                byte[] iv = new byte[8];
                byte[] des_key = new byte[24];
                byte[] privKey = new byte[32];

                // The same 32-byte privacy key buffer, this time split into a 24-byte key and 8
                // bytes of IV material.
                V3Util.UsmGetKey(ref privKey, Snmpv3Constants.SnmpPrivKey, snmp);

                // The three-key DES key is the first 24 key bytes.
                Buffer.BlockCopy(privKey, 0, des_key, 0, 24);
                // The IV is key bytes 24 to 31 XORed with the 8-byte salt.
                for (i = 0; i < 8; i++)
                {
                    iv[i] = (byte)(snmp.RcvV3PrivacyParameters[i] ^ privKey[24 + i]);
                }

                var tripleDes = new TripleDESCryptoServiceProvider();
                tripleDes.Key = des_key;
                tripleDes.IV = iv;
                tripleDes.Mode = CipherMode.CBC;
                tripleDes.Padding = PaddingMode.Zeros;
                byte[] buff = new byte[encPdu.Length - encPdu.Position];
                Buffer.BlockCopy(encPdu.ToArray(), (int)(encPdu.Position), buff, 0, (int)(encPdu.Length - encPdu.Position));
                ICryptoTransform ct = tripleDes.CreateDecryptor();
                try
                {
                    // Zero padding is set before this first attempt, so the decrypted bytes are
                    // written as the transform returns them.
                    var buffTemp = ct.TransformFinalBlock(buff, 0, buff.Length);
                    unencPdu.Write(buffTemp, 0, buffTemp.Length);
                }
                catch (Exception)
                {
                    // If the first attempt throws, it is retried once with a new decryptor, and a
                    // second failure reaches BerDecodeV3's catch.
                    tripleDes.Padding = PaddingMode.Zeros;
                    ICryptoTransform ct2 = tripleDes.CreateDecryptor();
                    var buffTemp = ct2.TransformFinalBlock(buff, 0, buff.Length);
                    unencPdu.Write(buffTemp, 0, buffTemp.Length);
                    ct2.Dispose();
                }
                ct.Dispose();
            }

        }
        #endregion

    }
}

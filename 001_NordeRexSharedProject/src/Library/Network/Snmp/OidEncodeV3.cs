/*
 * Serializes an SNMPv3 request held in a SnmpBase into BER bytes on the caller's stream, and
 * separately builds an unauthenticated report message. BerEncodeV3 builds the message from the
 * inside out: first the variable bindings, then the PDU, then the scoped PDU with its context
 * fields, which encrypt_scoped_pdu may encrypt, then the security parameters, the global header
 * and the version. Each piece is wrapped in a tag and a length by the inherited BerEnc helpers.
 * The outer message is assembled twice. The first build puts a placeholder in the authentication
 * field and is handed to V3Util.GenerateHmac; the second puts snmp.V3AuthParameters there, and
 * only that build is written to encPt. Both public methods return 0 on success and ERR when a
 * helper reports -1, and the second case can happen after some bytes are already in encPt.
 */
using System;
using System.IO;

namespace Library.Network.Snmp
{
    /// <summary>
    /// Inherits OidEncode, so the BerEnc helpers are called here without qualification.
    /// </summary>
    internal class OidEncodeV3 : OidEncode
    {
        /// <summary>
        /// Returned when any encoding step reports -1; success returns 0.
        /// </summary>
        private const int ERR = 5;

        /// <summary>
        /// Writes snmp to encPt as a complete SNMPv3 message. Before the call, snmp must hold the
        /// bindings, request fields, context, engine, user, flag and protocol values. Each
        /// MemoryStream holds one nested piece, and a piece is copied into its parent only after
        /// its own length is known, because BER writes a length before its content.
        /// </summary>
        public static int BerEncodeV3(SnmpBase snmp,MemoryStream encPt)
        {
            int buflength      = 0;
            int globalLength   = 0;
            MemoryStream encBuf      = new MemoryStream();
            MemoryStream encBufInt   = new MemoryStream();
            MemoryStream encSbuf     = new MemoryStream();
            MemoryStream gBCE1       = new MemoryStream();
            MemoryStream gBCE1D0     = new MemoryStream();
            MemoryStream gBCE0       = new MemoryStream();
            MemoryStream gBCE1D1     = new MemoryStream();
            MemoryStream gBCE2D1D1   = new MemoryStream();
            MemoryStream gBCE2D1     = new MemoryStream();
            MemoryStream gBCE2D1BCE1 = new MemoryStream();
            MemoryStream gBCE       = new MemoryStream();

            int         encIDsum     = 0;
            byte[]      zeroArray    = { 0x00 };
            // Encodes as an empty OctetString wherever a field is sent with no content.
            byte[]      zeroOct      = {};
            int         pduLength    = 0;
            int         no           = 0;
            int         encLength    = 0;
            int         snmpLength   = 0;
            
            // Zero-filled placeholder for the authentication field in the first build. Its size is
            // SnmpAuthParsLen unless the protocol is SHA-256, SHA-384 or SHA-512, which use their
            // own digest lengths.
            byte[]      tmpPkt = new byte[Snmpv3Constants.SnmpAuthParsLen];

            if(snmp.V3AuthProto == Snmpv3Constants.AuthProtocol.SnmpSha256Protocol)
                tmpPkt = new byte[Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha256DigestLen];
            else if(snmp.V3AuthProto == Snmpv3Constants.AuthProtocol.SnmpSha384Protocol)
                tmpPkt = new byte[Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha384DigestLen];
            else if(snmp.V3AuthProto == Snmpv3Constants.AuthProtocol.SnmpSha512Protocol)
                tmpPkt = new byte[Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha512DigestLen];

            // Each binding is encoded twice. The first pass writes to the scratch encBuf only to
            // total the content length in encLength1. The second pass writes to encBufInt behind a
            // Sequence tag and that length. For example, an OID of 10 bytes and an Integer value
            // of 3 bytes give encLength1 = 13, so the binding becomes a header announcing 13
            // followed by the same 13 bytes.
            for (int i = 0; i < snmp.GetVariableBindingsCount(); i++)
            {
                VariableBindings vb = snmp.GetVariableBindings(i);
                int encLength1 = 0;

                encLength1 += BerEncOid(encBuf, vb.InstanceOid);
                if (encLength1 == -1) return ERR;

                byte syntax = (byte)vb.Syntax;
                switch(syntax)
                {
                    case SnmpConstants.Syntax.Boolean:
                    case SnmpConstants.Syntax.Integer:
                        encLength1 += BerEncInteger(encBuf, (int)vb.IntVal, syntax);
                        if (encLength1 == -1) return ERR;
                        break;
                    case SnmpConstants.Syntax.Counter:
                    case SnmpConstants.Syntax.Gauge:
                    case SnmpConstants.Syntax.Timeticks:
                        encLength1 += BerEncUInteger32(encBuf, (uint)vb.IntVal, syntax);
                        if (encLength1 == -1) return ERR;
                        break;
                    case SnmpConstants.Syntax.Counter64:
                        encLength1 += BerEncUInteger64(encBuf, (ulong)vb.IntVal, syntax);
                        if (encLength1 == -1) return ERR;
                        break;
                    case SnmpConstants.Syntax.OctetString:
                    case SnmpConstants.Syntax.IpAddress:
                    case SnmpConstants.Syntax.SnmpOpaque:
                        encLength1 += BerEncOctetString(encBuf, vb.OctetString, syntax);
                        if (encLength1 == -1) return ERR;
                        break;
                    case SnmpConstants.Syntax.ObjectIdentifier:
                        encLength1 += BerEncOid(encBuf, vb.ValueOid);
                        if (encLength1 == -1) return ERR;
                        break;
                    // BitString, syntax 69 and any unlisted syntax (the default case) add no value
                    // bytes, so such a binding carries only its instance OID.
                    case (byte)BerTags.BitString:
                    case 69:
                        break;
                    case SnmpConstants.Syntax.NullTag:
                        encLength1 += BerEncNull(encBuf);
                        if (encLength1 == -1) return ERR;
                        break;
                    case SnmpConstants.NoSuchObject:
                    case SnmpConstants.NoSuchInstance:
                    case SnmpConstants.EndofMibView:
                        encLength1 += BerEncException(encBuf, syntax);
                        if (encLength1 == -1) return ERR;
                        break;
                    default:
                        break;
                }

                // The scratch bytes are thrown away; only their count in encLength1 is kept for
                // the length header below.
                encBuf.Close();
                encBuf = new MemoryStream();

                no += BerEncTag(encBufInt, SnmpConstants.Syntax.Sequence);
                if (no == -1) return ERR;

                no += BerEncLen(encBufInt, encLength1);
                if (no == -1) return ERR;

                no += BerEncOid(encBufInt, vb.InstanceOid);
                if (no == -1) return ERR;

                // This switch must write the same bytes as the one above for every syntax, or the
                // announced Sequence length will not match the content that follows.
                syntax = (byte)vb.Syntax;
                switch (syntax)
                {
                    case SnmpConstants.Syntax.Boolean:
                    case SnmpConstants.Syntax.Integer:
                        no += BerEncInteger(encBufInt, (int)vb.IntVal, syntax);
                        if (no == -1) return ERR;
                        break;
                    case SnmpConstants.Syntax.Counter:
                    case SnmpConstants.Syntax.Gauge:
                    case SnmpConstants.Syntax.Timeticks:
                        no += BerEncUInteger32(encBufInt, (uint)vb.IntVal, syntax);
                        if (no == -1) return ERR;
                        break;
                    case SnmpConstants.Syntax.Counter64:
                        no += BerEncUInteger64(encBufInt, (ulong)vb.IntVal, syntax);
                        if (no == -1) return ERR;
                        break;
                    case SnmpConstants.Syntax.OctetString:
                    case SnmpConstants.Syntax.IpAddress:
                    case SnmpConstants.Syntax.SnmpOpaque:
                        no += BerEncOctetString(encBufInt, vb.OctetString, syntax);
                        if (no == -1) return ERR;
                        break;
                    case SnmpConstants.Syntax.ObjectIdentifier:
                        no += BerEncOid(encBufInt, vb.ValueOid);
                        if (no == -1) return ERR;
                        break;
                    case SnmpConstants.Syntax.NullTag:
                        no += BerEncNull(encBufInt);
                        if (no == -1) return ERR;
                        break;
                    case (byte)BerTags.BitString:
                    case 69:
                        break;
                    case SnmpConstants.NoSuchObject:
                    case SnmpConstants.NoSuchInstance:
                    case SnmpConstants.EndofMibView:
                        no += BerEncException(encBufInt, syntax);
                        if (no == -1) return ERR;
                        break;
                    default:
                        break;
                }
            }

            // Wraps every binding collected in encBufInt into a single Sequence in encSbuf, which
            // is the binding list. encBufInt is then reset to collect the PDU's leading integers.
            pduLength += BerEncTag(encSbuf, SnmpConstants.Syntax.Sequence);
            if (pduLength == -1) return ERR;

            pduLength += BerEncLen(encSbuf, (int)encBufInt.Length);
            if (pduLength == -1) return ERR;

            encSbuf.Write(encBufInt.ToArray(), 0, (int)encBufInt.Length);

            encBufInt.Close();
            encBufInt = new MemoryStream();

            // The request ID comes first. GetBulk then adds non-repeaters and max-repetitions;
            // every other operation adds error status and error index.
            pduLength += BerEncInteger(encBufInt, snmp.RequestId, SnmpConstants.Syntax.Integer);
            if (pduLength == -1) return ERR;

            if(snmp.Operation == SnmpConstants.Operation.GetBulk)
            {
                pduLength += BerEncInteger(encBufInt, snmp.NonRepeaters, SnmpConstants.Syntax.Integer);
                if (pduLength == -1) return ERR;
                pduLength += BerEncInteger(encBufInt, snmp.MaxRepetitions, SnmpConstants.Syntax.Integer);
                if (pduLength == -1) return ERR;
            }
            else
            {
                pduLength += BerEncInteger(encBufInt, snmp.ErrSts, SnmpConstants.Syntax.Integer);
                if (pduLength == -1) return ERR;
                pduLength += BerEncInteger(encBufInt, snmp.ErrIdx, SnmpConstants.Syntax.Integer);
                if (pduLength == -1) return ERR;
            }

            // The PDU tag is 0xA0 ORed with the operation number, so operation 2 gives 0xA2. The
            // length counts the integers plus the binding list. That list is not copied here; it
            // follows this header when gBCE0 is assembled.
            buflength += BerEncTag(gBCE1D0, (byte)(0xA0 | snmp.Operation));
            if (buflength == -1) return ERR;

            buflength += BerEncLen(gBCE1D0, (int)encBufInt.Length + (int)encSbuf.Length);
            if (buflength == -1) return ERR;

            gBCE1D0.Write(encBufInt.ToArray(), 0, (int)encBufInt.Length);
            encBufInt.Close();
            encBufInt = new MemoryStream();

            // The context engine ID and context name are reused from encBufInt after the reset.
            // They come before the PDU inside the scoped PDU.
            buflength += BerEncString(encBufInt, snmp.V3ContextEngineId, SnmpConstants.Syntax.OctetString);
            if (buflength == -1) return ERR;

            buflength += BerEncOctetString(encBufInt, snmp.V3ContextName, SnmpConstants.Syntax.OctetString);
            if (buflength == -1) return ERR;

            // gBCE0 becomes the plaintext scoped PDU: a Sequence whose length is the sum of the
            // three parts written right after it, in the order context fields, PDU header with
            // integers, binding list.
            encLength = BerEncTag(gBCE0, SnmpConstants.Syntax.Sequence);
            if (encLength == -1) return ERR;

            encLength += BerEncLen(gBCE0, (int)encBufInt.Length + (int)gBCE1D0.Length + (int)encSbuf.Length);
            if (encLength == -1) return ERR;

            gBCE0.Write(encBufInt.ToArray(), 0, (int)encBufInt.Length);
            gBCE0.Write(gBCE1D0.ToArray(), 0, (int)gBCE1D0.Length);
            gBCE0.Write(encSbuf.ToArray(), 0, (int)encSbuf.Length);

            encBufInt.Close();
            encBufInt = new MemoryStream();
            // When the privacy flag is set, the scoped PDU is encrypted into gBCE1 and wrapped as
            // an OctetString in gBCE1D1. Otherwise gBCE1D1 stays empty and gBCE0 is sent later as
            // it is. The byte count returned by encrypt_scoped_pdu is not used; the OctetString
            // length comes from gBCE1.Length.
            if((snmp.V3GlobalDataMsgFlag & Snmpv3Constants.SnmpV3PrivFlag) > 0)
            {
                encrypt_scoped_pdu(gBCE0, gBCE1, snmp);

                encLength = BerEncTag(gBCE1D1, SnmpConstants.Syntax.OctetString);
                if (encLength == -1) return ERR;

                encLength += BerEncLen(gBCE1D1, (int)gBCE1.Length);
                if (encLength == -1) return ERR;

                gBCE1D1.Write(gBCE1.ToArray(), 0, (int)gBCE1.Length);
                gBCE1.Close();
            }

            // First build of the security parameters, encoded after any encryption has run. The
            // order is engine ID, boots, time, user name, the authentication field, then the
            // privacy parameters.
            encIDsum += BerEncString(encBufInt, snmp.V3AuthEngineId, SnmpConstants.Syntax.OctetString);
            if (encIDsum == -1) return ERR;

            encIDsum += BerEncInteger(encBufInt, snmp.V3AuthEngineBoots, SnmpConstants.Syntax.Integer);
            if (encIDsum == -1) return ERR;

            encIDsum += BerEncInteger(encBufInt, snmp.V3AuthEngineTime, SnmpConstants.Syntax.Integer);
            if (encIDsum == -1) return ERR;

            encIDsum += BerEncOctetString(encBufInt, snmp.V3UserName, SnmpConstants.Syntax.OctetString);
            if (encIDsum == -1) return ERR;

            // When the authentication flag is set, the zero-filled tmpPkt fills the field;
            // otherwise the field is an empty OctetString.
            if((snmp.V3GlobalDataMsgFlag & Snmpv3Constants.SnmpV3AuthFlag) > 0)
            {
                encIDsum += BerEncString(encBufInt, tmpPkt, SnmpConstants.Syntax.OctetString);
                if (encIDsum == -1) return ERR;
            }
            else
            {
                encIDsum += BerEncString(encBufInt, zeroOct, SnmpConstants.Syntax.OctetString);
                if (encIDsum == -1) return ERR;
            }

            encIDsum += BerEncString(encBufInt, snmp.V3PrivacyParameters, SnmpConstants.Syntax.OctetString);
            if (encIDsum == -1) return ERR;

            // The security parameters are first wrapped in a Sequence in gBCE2D1BCE1. That whole
            // Sequence then becomes the content of an OctetString in gBCE2D1.
            encLength = BerEncTag(gBCE2D1BCE1, SnmpConstants.Syntax.Sequence);
            if (encLength == -1) return ERR;

            encLength += BerEncLen(gBCE2D1BCE1, (int)encBufInt.Length);
            if (encLength == -1) return ERR;

            gBCE2D1BCE1.Write(encBufInt.ToArray(), 0, (int)encBufInt.Length);
            encBufInt.Close();
            encBufInt = new MemoryStream();

            encLength = BerEncTag(gBCE2D1, SnmpConstants.Syntax.OctetString);
            if (encLength == -1) return ERR;

            encLength += BerEncLen(gBCE2D1, (int)gBCE2D1BCE1.Length);
            if (encLength == -1) return ERR;

            gBCE2D1.Write(gBCE2D1BCE1.ToArray(), 0, (int)gBCE2D1BCE1.Length);
            gBCE2D1BCE1.Close();

            // Global header: message ID, max size, the flag byte as a one-byte OctetString, and
            // the security model. Below, it is wrapped in a Sequence in gBCE2D1D1 and used
            // unchanged by both builds.
            globalLength += BerEncInteger(encBufInt, snmp.V3GlobalDataMsgid, SnmpConstants.Syntax.Integer);
            if (globalLength == -1) return ERR;

            globalLength += BerEncInteger(encBufInt, snmp.V3GlobalDataMaxSize, SnmpConstants.Syntax.Integer);
            if (globalLength == -1) return ERR;

            // zeroArray is reused as a one-element buffer that holds the flag byte.
            zeroArray[0] = snmp.V3GlobalDataMsgFlag;
            globalLength	+= BerEncString(encBufInt, zeroArray, SnmpConstants.Syntax.OctetString);
            if (globalLength == -1) return ERR;

            globalLength += BerEncInteger(encBufInt, snmp.V3GlobalDataSecurityModel, SnmpConstants.Syntax.Integer);
            if (globalLength == -1) return ERR;

            encLength = BerEncTag(gBCE2D1D1, SnmpConstants.Syntax.Sequence);
            if (encLength == -1) return ERR;

            encLength += BerEncLen(gBCE2D1D1, (int)encBufInt.Length);
            if (encLength == -1) return ERR;

            gBCE2D1D1.Write(encBufInt.ToArray(), 0, (int)encBufInt.Length);
            encBufInt.Close();
            encBufInt = new MemoryStream();

            // The version integer goes into the reset encBufInt.
            encLength += BerEncInteger(encBufInt, snmp.Ver, SnmpConstants.Syntax.Integer);
            if (encLength == -1) return ERR;

            // The outer length adds up the version, global header, security parameters, and either
            // the encrypted or the plaintext scoped PDU. For example, pieces of 3, 16, 60 and 40
            // bytes give 119.
            if((snmp.V3GlobalDataMsgFlag & Snmpv3Constants.SnmpV3PrivFlag) > 0)
            {
                snmpLength = (int)(encBufInt.Length + gBCE2D1D1.Length + gBCE2D1.Length + gBCE1D1.Length);
            }
            else
            {
                snmpLength = (int)(encBufInt.Length + gBCE2D1D1.Length + gBCE2D1.Length + gBCE0.Length);
            }
            // gBCE holds the first full message, with the placeholder in the authentication field.
            // It is never written to encPt.
            encLength = BerEncTag(gBCE, SnmpConstants.Syntax.Sequence);
            if (encLength == -1) return ERR;

            encLength += BerEncLen(gBCE, snmpLength);
            if (encLength == -1) return ERR;

            gBCE.Write(encBufInt.ToArray(), 0, (int)encBufInt.Length);
            encBufInt.Close();
            encBufInt = new MemoryStream();

            gBCE.Write(gBCE2D1D1.ToArray(), 0, (int)gBCE2D1D1.Length);
            gBCE.Write(gBCE2D1.ToArray(), 0, (int)gBCE2D1.Length);
            if((snmp.V3GlobalDataMsgFlag & Snmpv3Constants.SnmpV3PrivFlag) > 0)
            {
                gBCE.Write(gBCE1D1.ToArray(), 0, (int)gBCE1D1.Length);
            }
            else
            {
                gBCE.Write(gBCE0.ToArray(), 0, (int)gBCE0.Length);
            }

            // Receives the flags, the auth protocol, the whole first-build message and snmp. The
            // second build below then reads snmp.V3AuthParameters.
            V3Util.GenerateHmac(snmp.V3GlobalDataMsgFlag, snmp.V3AuthProto, gBCE.ToArray(), snmp);
            gBCE.Close();

            // Second build. The version is encoded again because encBufInt was reset after the
            // first build was copied.
            encLength += BerEncInteger(encBufInt, snmp.Ver, SnmpConstants.Syntax.Integer);
            if (encLength == -1) return ERR;

            if((snmp.V3GlobalDataMsgFlag & Snmpv3Constants.SnmpV3PrivFlag) > 0)
            {
                snmpLength = (int)(encBufInt.Length + gBCE2D1D1.Length + gBCE2D1.Length + gBCE1D1.Length);
            }
            else
            {
                snmpLength = (int)(encBufInt.Length + gBCE2D1D1.Length + gBCE2D1.Length + gBCE0.Length);
            }
            // From here on, bytes go straight to encPt in this order: outer Sequence header,
            // version, global header.
            encLength = BerEncTag(encPt, SnmpConstants.Syntax.Sequence);
            if (encLength == -1) return ERR;

            encLength += BerEncLen(encPt, snmpLength);
            if (encLength == -1) return ERR;

            encPt.Write(encBufInt.ToArray(), 0, (int)encBufInt.Length);
            encBufInt.Close();
            encBufInt = new MemoryStream();

            encPt.Write(gBCE2D1D1.ToArray(), 0, (int)gBCE2D1D1.Length);
            // gBCE2D1BCE1 and gBCE2D1 were closed after the first build, so fresh streams are
            // needed before the security parameters are rebuilt.
            gBCE2D1BCE1 = new MemoryStream();

            gBCE2D1.Close();
            gBCE2D1 = new MemoryStream();
            
            // Rebuilt like the first time, except that snmp.V3AuthParameters always fills the
            // authentication field, whatever the authentication flag says.
            encIDsum	+= BerEncString(encBufInt, snmp.V3AuthEngineId, SnmpConstants.Syntax.OctetString);
            if (encIDsum == -1) return ERR;

            encIDsum	+= BerEncInteger(encBufInt, snmp.V3AuthEngineBoots, SnmpConstants.Syntax.Integer);
            if (encIDsum == -1) return ERR;

            encIDsum	+= BerEncInteger(encBufInt, snmp.V3AuthEngineTime, SnmpConstants.Syntax.Integer);
            if (encIDsum == -1) return ERR;

            encIDsum	+= BerEncOctetString(encBufInt, snmp.V3UserName, SnmpConstants.Syntax.OctetString);
            if (encIDsum == -1) return ERR;

            encIDsum	+= BerEncString(encBufInt, snmp.V3AuthParameters, SnmpConstants.Syntax.OctetString);
            if (encIDsum == -1) return ERR;

            encIDsum	+= BerEncString(encBufInt, snmp.V3PrivacyParameters, SnmpConstants.Syntax.OctetString);
            if (encIDsum == -1) return ERR;

            encLength = BerEncTag(gBCE2D1BCE1, SnmpConstants.Syntax.Sequence);
            if (encLength == -1) return ERR;

            encLength += BerEncLen(gBCE2D1BCE1, (int)encBufInt.Length);
            if (encLength == -1) return ERR;

            gBCE2D1BCE1.Write(encBufInt.ToArray(), 0, (int)encBufInt.Length);
            encBufInt.Close();

            encLength = BerEncTag(gBCE2D1, SnmpConstants.Syntax.OctetString);
            if (encLength == -1) return ERR;

            encLength += BerEncLen(gBCE2D1, (int)gBCE2D1BCE1.Length);
            if (encLength == -1) return ERR;

            gBCE2D1.Write(gBCE2D1BCE1.ToArray(), 0, (int)gBCE2D1BCE1.Length);
            gBCE2D1BCE1.Close();

            // The rebuilt security parameters, followed by the encrypted or plaintext scoped PDU
            // from the first build, complete the message.
            encPt.Write(gBCE2D1.ToArray(), 0, (int)gBCE2D1.Length);

            if((snmp.V3GlobalDataMsgFlag & Snmpv3Constants.SnmpV3PrivFlag) > 0)
            {
                encPt.Write(gBCE1D1.ToArray(), 0, (int)gBCE1D1.Length);
            }
            else
            {
                encPt.Write(gBCE0.ToArray(), 0, (int)gBCE0.Length);
            }
            return 0;
        }

        /// <summary>
        /// Encrypts the bytes of unencPdu into encPdu with the cipher selected by
        /// snmp.V3PrivacyProto and returns the number of bytes written. For the no-protocol value,
        /// the invalid value or any unlisted protocol, it writes nothing and returns 0. Each branch
        /// gets its IV from V3Util.GenerateIv and fills a 32-byte buffer through V3Util.UsmGetKey
        /// with SnmpPrivKey. It then uses the first 8, 16, 24 or 32 bytes of that buffer as the
        /// key.
        /// </summary>
        private static int encrypt_scoped_pdu(MemoryStream unencPdu, MemoryStream encPdu, SnmpBase snmp)
        {
            byte[] iv;	//initialization vector
            byte[] pass;
            byte[] desKey = new byte[8];
            byte[] aesKey = new byte[16];
            byte[] bitKey = new byte[24];//192bit
            byte[] bitKey2 = new byte[32];//256bit

            byte[] unencPdus = unencPdu.ToArray();

            int encLength = 0;

            if (snmp.V3PrivacyProto == Snmpv3Constants.EncryptProtocol.SnmpNoProtocol || snmp.V3PrivacyProto == Snmpv3Constants.SnmpInvalidProtocol)
                return encLength;
            
            // DESCryptoServiceProvider keeps its default CBC mode and PKCS7 padding here. The
            // output therefore grows to the next multiple of 8: 21 bytes give 24, and an exact 24
            // gives 32.
            if(snmp.V3PrivacyProto == Snmpv3Constants.EncryptProtocol.SnmpDesProtocol) // DES
            {
                iv = new byte[8];
                V3Util.GenerateIv(ref iv, snmp);
                pass = new byte[32];
                V3Util.UsmGetKey(ref pass, Snmpv3Constants.SnmpPrivKey, snmp);

                Buffer.BlockCopy(pass, 0, desKey, 0, 8);
            
                System.Security.Cryptography.SymmetricAlgorithm algorithm = new System.Security.Cryptography.DESCryptoServiceProvider{Key = desKey, IV = iv};
                
                byte[] arrayEncrypt = unencPdus;

                using(System.Security.Cryptography.ICryptoTransform encryptor = algorithm.CreateEncryptor())
                {
                    byte[] outBuffer = encryptor.TransformFinalBlock(arrayEncrypt, 0, arrayEncrypt.Length);
                    encPdu.Write(outBuffer, 0, outBuffer.Length);
                    encLength = outBuffer.Length;
                }
            }
            else if (snmp.V3PrivacyProto == Snmpv3Constants.EncryptProtocol.SnmpAesProtocol) // AES128
            {
                iv = new byte[16];
                V3Util.GenerateIv(ref iv, snmp);
                pass = new byte[32];
                V3Util.UsmGetKey(ref pass, Snmpv3Constants.SnmpPrivKey, snmp);

                Buffer.BlockCopy(pass, 0, aesKey, 0, 16);
            
                // RijndaelManaged keeps its default 128-bit block and padding but runs in CFB
                // mode. Only as many output bytes as the plaintext has are written, so the
                // ciphertext length equals the plaintext length and any padding bytes are dropped.
                System.Security.Cryptography.RijndaelManaged algorithm = new System.Security.Cryptography.RijndaelManaged{IV = iv, Key = aesKey, Mode = System.Security.Cryptography.CipherMode.CFB};

                byte[] arrayEncrypt = unencPdus;

                using(System.Security.Cryptography.ICryptoTransform encryptor = algorithm.CreateEncryptor())
                {
                    byte[] outBuffer = encryptor.TransformFinalBlock(arrayEncrypt, 0, arrayEncrypt.Length);
                    encPdu.Write(outBuffer, 0, arrayEncrypt.Length);
                    encLength = arrayEncrypt.Length;
                }
            }
            else if (snmp.V3PrivacyProto == Snmpv3Constants.EncryptProtocol.SnmpAes192Protocol) // AES192
            {
                iv = new byte[16];
                V3Util.GenerateIv(ref iv, snmp);
                pass = new byte[32];
                V3Util.UsmGetKey(ref pass, Snmpv3Constants.SnmpPrivKey, snmp);

                // Same as the AES128 branch, but with a 24-byte key.
                Buffer.BlockCopy(pass, 0, bitKey, 0, 24);
            
                System.Security.Cryptography.RijndaelManaged algorithm = new System.Security.Cryptography.RijndaelManaged{IV = iv, Key = bitKey, Mode = System.Security.Cryptography.CipherMode.CFB};

                byte[] arrayEncrypt = unencPdus;

                using(System.Security.Cryptography.ICryptoTransform encryptor = algorithm.CreateEncryptor())
                {
                    byte[] outBuffer = encryptor.TransformFinalBlock(arrayEncrypt, 0, arrayEncrypt.Length);
                    encPdu.Write(outBuffer, 0, arrayEncrypt.Length);
                    encLength = arrayEncrypt.Length;
                }
            }
            else if (snmp.V3PrivacyProto == Snmpv3Constants.EncryptProtocol.SnmpAes256Protocol) // AES256
            {
                iv = new byte[16];
                V3Util.GenerateIv(ref iv, snmp);
                pass = new byte[32];
                V3Util.UsmGetKey(ref pass, Snmpv3Constants.SnmpPrivKey, snmp);

                // Same again, but the whole 32-byte derived buffer is the key.
                Buffer.BlockCopy(pass, 0, bitKey2, 0, 32);
            
                System.Security.Cryptography.RijndaelManaged algorithm = new System.Security.Cryptography.RijndaelManaged{IV = iv, Key = bitKey2, Mode = System.Security.Cryptography.CipherMode.CFB};

                byte[] arrayEncrypt = unencPdus;

                using(System.Security.Cryptography.ICryptoTransform encryptor = algorithm.CreateEncryptor())
                {
                    byte[] outBuffer = encryptor.TransformFinalBlock(arrayEncrypt, 0, arrayEncrypt.Length);
                    encPdu.Write(outBuffer, 0, arrayEncrypt.Length);
                    encLength = arrayEncrypt.Length;
                }
            }
            else if (snmp.V3PrivacyProto == Snmpv3Constants.EncryptProtocol.SnmpTripleDesProtocol) // 3DES
            {
                iv = new byte[8];
                V3Util.GenerateIv(ref iv, snmp);
                bitKey = new byte[24];
                pass = new byte[32];
                V3Util.UsmGetKey(ref pass, Snmpv3Constants.SnmpPrivKey, snmp);

                Buffer.BlockCopy(pass, 0, bitKey, 0, 24);

                // CBC mode with padding turned off, so the input must be a whole number of 8-byte
                // blocks before it is transformed.
                System.Security.Cryptography.SymmetricAlgorithm algorithm = new System.Security.Cryptography.TripleDESCryptoServiceProvider{Key = bitKey, IV = iv, Mode = System.Security.Cryptography.CipherMode.CBC, Padding = System.Security.Cryptography.PaddingMode.None};

                byte[] arrayEncrypt = unencPdus;

                using(System.Security.Cryptography.ICryptoTransform encryptor = algorithm.CreateEncryptor())
                {
                    byte[] outBuffer;
                    // Other lengths are copied into a zero-filled buffer rounded up to the next
                    // multiple of 8. For example, 21 bytes become 24, with the last 3 bytes 0.
                    // Lengths already divisible by 8 pass through unchanged.
                    if (arrayEncrypt.Length % 8 == 0)
                    {
                        outBuffer = encryptor.TransformFinalBlock(arrayEncrypt, 0, arrayEncrypt.Length);
                    }
                    else
                    {
                        byte[] padBuffer = new byte[8 * (arrayEncrypt.Length / 8 + 1)];
                        Buffer.BlockCopy(arrayEncrypt, 0, padBuffer, 0, arrayEncrypt.Length);
                        outBuffer = encryptor.TransformFinalBlock(padBuffer, 0, padBuffer.Length);
                    }
                    encPdu.Write(outBuffer, 0, outBuffer.Length);
                    encLength = outBuffer.Length;
                }
            }
            return encLength;
        }

        /// <summary>
        /// Writes an SNMPv3 report message to encPt without authentication or encryption. The PDU
        /// has an empty binding list, an empty context engine ID and snmp's context name. The
        /// security parameters carry an empty engine ID, boots and time of 0, the user name, and
        /// empty auth and privacy fields. It returns 0 or ERR just as BerEncodeV3 does.
        /// </summary>
        public static int BerEncodeV3Report(SnmpBase snmp,MemoryStream encPt)
        {
            byte[] flagData = new byte[1];
            byte[] zeroOct = {};
            MemoryStream gBCE0 = new MemoryStream();
            MemoryStream buf = new MemoryStream();
            MemoryStream unit = new MemoryStream();
            MemoryStream gBCE2D1 = new MemoryStream();
            MemoryStream gBCE2D1BCE1 = new MemoryStream();
            MemoryStream gBCE0D0 = new MemoryStream();
            MemoryStream gBCE = new MemoryStream();

             // ReportPDU
            if (OidEncode.BerEncTag(unit, SnmpConstants.Syntax.Sequence) == -1) return ERR;
            // unit is an empty binding list, a Sequence header with length 0, which is placed
            // after the PDU integers.
            if (OidEncode.BerEncLen(unit, 0) == -1) return ERR;
            if (OidEncode.BerEncInteger(gBCE0D0, snmp.RequestId, SnmpConstants.Syntax.Integer) == -1) return ERR;
            if (OidEncode.BerEncInteger(gBCE0D0, snmp.ErrSts, SnmpConstants.Syntax.Integer) == -1) return ERR;
            if (OidEncode.BerEncInteger(gBCE0D0, snmp.ErrIdx, SnmpConstants.Syntax.Integer) == -1) return ERR;

            // The PDU tag is 0xA0 ORed with snmp.Operation. Its length covers the three integers
            // plus unit, which is written after buf when gBCE0 is assembled.
            if (OidEncode.BerEncTag(buf, (byte)(0xA0 | snmp.Operation)) == -1) return ERR;
            if (OidEncode.BerEncLen(buf, (int)gBCE0D0.Length + (int)unit.Length) == -1) return ERR;
            buf.Write(gBCE0D0.ToArray(), 0, (int)gBCE0D0.Length);
            gBCE0D0.Close();
            gBCE0D0 = new MemoryStream();

            // Context fields of the scoped PDU: an empty engine ID, then the context name.
            if (OidEncode.BerEncString(gBCE0D0, zeroOct, SnmpConstants.Syntax.OctetString) == -1) return ERR;
            if (OidEncode.BerEncOctetString(gBCE0D0, snmp.V3ContextName, SnmpConstants.Syntax.OctetString) == -1) return ERR;

            if (OidEncode.BerEncTag(gBCE0, SnmpConstants.Syntax.Sequence) == -1) return ERR;
            if (OidEncode.BerEncLen(gBCE0, (int)gBCE0D0.Length + (int)buf.Length + (int)unit.Length) == -1) return ERR;

            gBCE0.Write(gBCE0D0.ToArray(), 0, (int)gBCE0D0.Length);
            gBCE0.Write(buf.ToArray(), 0, (int)buf.Length);
            gBCE0.Write(unit.ToArray(), 0, (int)unit.Length);

            gBCE0D0.Close();
            gBCE0D0 = new MemoryStream();

            // Security parameters: empty engine ID, boots 0, time 0 and the user name, followed by
            // empty auth and privacy fields.
            if (OidEncode.BerEncString(gBCE0D0, zeroOct, SnmpConstants.Syntax.OctetString) == -1) return ERR;
            if (OidEncode.BerEncInteger(gBCE0D0, 0, SnmpConstants.Syntax.Integer) == -1) return ERR;
            if (OidEncode.BerEncInteger(gBCE0D0, 0, SnmpConstants.Syntax.Integer) == -1) return ERR;
            if (OidEncode.BerEncOctetString(gBCE0D0, snmp.V3UserName, SnmpConstants.Syntax.OctetString) == -1) return ERR;

            if (OidEncode.BerEncString(gBCE0D0, zeroOct, SnmpConstants.Syntax.OctetString) == -1) return ERR;
            if (OidEncode.BerEncString(gBCE0D0, zeroOct, SnmpConstants.Syntax.OctetString) == -1) return ERR;

            //BERシーケンスで囲む
            if (OidEncode.BerEncTag(gBCE2D1BCE1, SnmpConstants.Syntax.Sequence) == -1) return ERR;
            if (OidEncode.BerEncLen(gBCE2D1BCE1, (int)gBCE0D0.Length) == -1) return ERR;
            gBCE2D1BCE1.Write(gBCE0D0.ToArray(), 0, (int)gBCE0D0.Length);

            gBCE0D0.Close();
            gBCE0D0 = new MemoryStream();

            if (OidEncode.BerEncTag(gBCE2D1, SnmpConstants.Syntax.OctetString) == -1) return ERR;
            if (OidEncode.BerEncLen(gBCE2D1, (int)gBCE2D1BCE1.Length) == -1) return ERR;
            gBCE2D1.Write(gBCE2D1BCE1.ToArray(), 0, (int)gBCE2D1BCE1.Length);
            gBCE2D1BCE1.Close();

            //V3情報
            if (OidEncode.BerEncInteger(gBCE0D0, snmp.V3GlobalDataMsgid++, SnmpConstants.Syntax.Integer) == -1) return ERR;
            if (OidEncode.BerEncInteger(gBCE0D0, snmp.V3GlobalDataMaxSize, SnmpConstants.Syntax.Integer) == -1) return ERR;

            // The flag byte is the fixed SnmpV3ReptFlag rather than snmp's own flags.
            flagData[0] = Snmpv3Constants.SnmpV3ReptFlag;
            if (OidEncode.BerEncString(gBCE0D0, flagData, SnmpConstants.Syntax.OctetString) == -1) return ERR;
            if (OidEncode.BerEncInteger(gBCE0D0, snmp.V3GlobalDataSecurityModel, SnmpConstants.Syntax.Integer) == -1) return ERR;

            if (OidEncode.BerEncTag(gBCE, SnmpConstants.Syntax.Sequence) == -1) return ERR;
            if (OidEncode.BerEncLen(gBCE, (int)gBCE0D0.Length) == -1) return ERR;
            gBCE.Write(gBCE0D0.ToArray(), 0, (int)gBCE0D0.Length);

            gBCE0D0.Close();
            gBCE0D0 = new MemoryStream();

            //バージョン
            if (OidEncode.BerEncInteger(gBCE0D0, snmp.Ver, SnmpConstants.Syntax.Integer) == -1) return ERR;

            //全長
            int totalLength = (int)(gBCE0D0.Length + gBCE.Length + gBCE2D1.Length + gBCE0.Length);

            // The parts are written in the order they are summed in totalLength: version, global
            // header, security parameters, scoped PDU.
            if (OidEncode.BerEncTag(encPt, SnmpConstants.Syntax.Sequence) == -1) return ERR;
            if (OidEncode.BerEncLen(encPt, totalLength) == -1) return ERR;

            encPt.Write(gBCE0D0.ToArray(), 0, (int)gBCE0D0.Length);
            gBCE0D0.Close();
            encPt.Write(gBCE.ToArray(), 0, (int)gBCE.Length);
            encPt.Write(gBCE2D1.ToArray(), 0, (int)gBCE2D1.Length);
            encPt.Write(gBCE0.ToArray(), 0, (int)gBCE0.Length);
            
            return 0;
        }
    }
}

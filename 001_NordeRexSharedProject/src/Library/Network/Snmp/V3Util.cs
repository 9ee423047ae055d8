/*
 * Derives SNMPv3 user-based security keys from passwords, computes the HMAC written into a
 * message's authentication parameters, and builds the per-message initialization vector for
 * privacy encryption, all by reading and writing state on a SnmpBase instance. GenerateKeyedHash,
 * or generate_keyed_hash for a single key, runs a password through GenerateKu and then localizes
 * the result to the engine ID with GenerateKul, storing the outcome in V3AuthKey and V3PrivacyKey.
 * GenerateHmac and GenerateIv later fetch those stored keys through UsmGetKey, so the keys must be
 * generated before either is used. GenerateIv also advances the salt counters held on the
 * SnmpBase, so each call uses up one salt value.
 */
using System;
using System.Text;

namespace Library.Network.Snmp
{
    internal class V3Util
    {
        /// <summary>
        /// Only generate_keyed_hash needs an instance; every other method here is static.
        /// </summary>
        public V3Util() { }

        /// <summary>
        /// A parameter for an initial vector is generated.
        /// </summary>
        /// <param name="ivPtr">An area to store a generated parameter.</param>
        /// <param name="snmp">SNMPv3 instance</param>
        public static void GenerateIv(ref byte[] ivPtr, SnmpBase snmp)
        {
            uint u;
            byte[] iv_int;

            // The IV is built only when the instance's own message flags ask for privacy;
            // otherwise ivPtr and the salt counters are left untouched.
            if ((snmp.V3GlobalDataMsgFlag & Snmpv3Constants.SnmpV3PrivFlag) == 0)
            {
                return;
            }

            // A privacy protocol matching no case falls through the switch, leaving ivPtr,
            // V3PrivacyParameters and the counters unchanged.
            switch (snmp.V3PrivacyProto)
            {
                case Snmpv3Constants.EncryptProtocol.SnmpDesProtocol:
                    // HostToNetworkOrder followed by BitConverter.GetBytes yields the value's
                    // bytes most significant first on any host, and the first four of them fill IV
                    // bytes 0-3; for example boots 3 gives 00 00 00 03.
                    iv_int = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(snmp.V3AuthEngineBoots));
                    System.Buffer.BlockCopy(iv_int, 0, ivPtr, 0, 4);
                    // Bytes 4-7 take the current DES salt counter in the same order, so the 8-byte
                    // salt is boots followed by counter; ivPtr must hold at least 8 bytes.
                    int snmp_des_salt_int = (int)snmp.V3SnmpDesSaltInteger;
                    u = (uint)System.Net.IPAddress.HostToNetworkOrder(snmp_des_salt_int);
                    iv_int = BitConverter.GetBytes(u);
                    System.Buffer.BlockCopy(iv_int, 0, ivPtr, 4, 4);
                    // The salt is copied into V3PrivacyParameters before the XOR below, so the
                    // parameters carry the plain salt while ivPtr ends up holding salt XOR pre-IV.
                    System.Buffer.BlockCopy(ivPtr, 0, snmp.V3PrivacyParameters, 0, 8);

                    // Sized 32 because UsmGetKey copies that many privacy-key bytes; the DES
                    // pre-IV is key bytes 8-15.
                    byte[] usm_key = new byte[32];
                    UsmGetKey(ref usm_key, Snmpv3Constants.SnmpPrivKey, snmp);

                    // Perform Exclusive OR with pre-IV
                    for (int i = 0; i < 8; i++)
                    {
                        ivPtr[i] ^= usm_key[i + 8];
                    }

                    // Advancing the counter after use gives the next message a different salt even
                    // when the boot count has not changed.
                    snmp.V3SnmpDesSaltInteger++;
                    break;
                // Same salt layout and counter as DES, but the pre-IV comes from key bytes 24-31,
                // the last 8 bytes of the 32-byte privacy key.
                case Snmpv3Constants.EncryptProtocol.SnmpTripleDesProtocol:
                    iv_int = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(snmp.V3AuthEngineBoots));
                    System.Buffer.BlockCopy(iv_int, 0, ivPtr, 0, 4);
                    int snmp_3des_salt_int = (int)snmp.V3SnmpDesSaltInteger;
                    u = (uint)System.Net.IPAddress.HostToNetworkOrder(snmp_3des_salt_int);
                    iv_int = BitConverter.GetBytes(u);
                    System.Buffer.BlockCopy(iv_int, 0, ivPtr, 4, 4);
                    System.Buffer.BlockCopy(ivPtr, 0, snmp.V3PrivacyParameters, 0, 8);

                    byte[] usm3_key = new byte[32];
                    UsmGetKey(ref usm3_key, Snmpv3Constants.SnmpPrivKey, snmp);

                    // Perform Exclusive OR with pre-IV
                    for (int i = 0; i < 8; i++)
                    {
                        ivPtr[i] ^= usm3_key[i + 24];
                    }
                    snmp.V3SnmpDesSaltInteger++;
                    break;
                // All three AES key sizes share one layout: a 16-byte IV of boots, engine time and
                // a 64-bit salt split into high and low 32-bit halves, each written most
                // significant byte first, with no XOR step.
                case Snmpv3Constants.EncryptProtocol.SnmpAesProtocol:
                case Snmpv3Constants.EncryptProtocol.SnmpAes192Protocol:
                case Snmpv3Constants.EncryptProtocol.SnmpAes256Protocol:
                    iv_int = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(snmp.V3AuthEngineBoots));
                    System.Buffer.BlockCopy(iv_int, 0, ivPtr, 0, 4);
                    // Bytes 4-7 come from the engine time rather than from a counter, unlike the
                    // DES cases.
                    int snmp_aes_salt_int = snmp.V3AuthEngineTime;
                    u = (uint)System.Net.IPAddress.HostToNetworkOrder(snmp_aes_salt_int);
                    iv_int = BitConverter.GetBytes(u);
                    System.Buffer.BlockCopy(iv_int, 0, ivPtr, 4, 4);
                    uint u64_high = snmp.V3SnmpAesSaltU64High;
                    u = (uint)System.Net.IPAddress.HostToNetworkOrder((int)u64_high);
                    iv_int = BitConverter.GetBytes(u);
                    System.Buffer.BlockCopy(iv_int, 0, ivPtr, 8, 4);
                    uint u64_low = snmp.V3SnmpAesSaltU64Low;
                    u = (uint)System.Net.IPAddress.HostToNetworkOrder((int)u64_low);
                    iv_int = BitConverter.GetBytes(u);
                    System.Buffer.BlockCopy(iv_int, 0, ivPtr, 12, 4);
                    // Only the 64-bit salt, IV bytes 8-15, goes into V3PrivacyParameters; boots
                    // and time are not copied there. ivPtr must hold at least 16 bytes on this
                    // path.
                    System.Buffer.BlockCopy(ivPtr, 8, snmp.V3PrivacyParameters, 0, 8);
                    // count up
                    snmp.V3SnmpAesSaltU64Low++;
                    // The high half is carried into only when the low half wraps around to 0, so
                    // the pair counts as one 64-bit value; for example high 7 with a wrapping low
                    // becomes high 8, low 0.
                    if (snmp.V3SnmpAesSaltU64Low == 0)
                    {
                        snmp.V3SnmpAesSaltU64High++;
                    }
                    break;
            }
        }
        /// <summary>
        /// KEY#?? are read from the key for authentication.
        /// </summary>
        /// <param name="keyPtr">A place to get an authentication key</param>
        /// <param name="keyType">An authentication key type is set</param>
        /// <param name="snmp">SNMPv3 instance</param>
        public static void UsmGetKey(ref byte[] keyPtr, byte keyType, SnmpBase snmp)
        {
            // A null destination is ignored; a non-null one must be at least as long as the length
            // chosen below, or BlockCopy throws.
            if (keyPtr == null)
            {
                return;
            }

            // Stays 0 when the protocol matches no case, so an unknown protocol or key type copies
            // nothing and keyPtr keeps its previous contents.
            int key_len = 0;
            switch (keyType)
            {
                case Snmpv3Constants.SnmpAuthKey:

                    switch (snmp.V3AuthProto)
                    {
                        case Snmpv3Constants.AuthProtocol.SnmpMd5Protocol:
                            key_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacMd5KeyLen;
                            break;
                        case Snmpv3Constants.AuthProtocol.SnmpSha1Protocol:
                            key_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha1KeyLen;
                            break;
                        case Snmpv3Constants.AuthProtocol.SnmpSha256Protocol:
                            key_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha256KeyLen;
                            break;
                        case Snmpv3Constants.AuthProtocol.SnmpSha384Protocol:
                            key_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha384KeyLen;
                            break;
                        case Snmpv3Constants.AuthProtocol.SnmpSha512Protocol:
                            key_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha512KeyLen;
                            break;
                    }
                    // Copies the leading key_len bytes of the stored auth key, so V3AuthKey must
                    // already hold a key generated for the current V3AuthProto.
                    System.Buffer.BlockCopy(snmp.V3AuthKey, 0, keyPtr, 0, key_len);
                    break;

                case Snmpv3Constants.SnmpPrivKey:

                    switch (snmp.V3PrivacyProto)
                    {
                        case Snmpv3Constants.EncryptProtocol.SnmpDesProtocol:
                        case Snmpv3Constants.EncryptProtocol.SnmpTripleDesProtocol:
                        case Snmpv3Constants.EncryptProtocol.SnmpAesProtocol:
                        case Snmpv3Constants.EncryptProtocol.SnmpAes192Protocol:
                        case Snmpv3Constants.EncryptProtocol.SnmpAes256Protocol:
                            // Every privacy protocol copies 32 bytes, so V3PrivacyKey must be
                            // at least that long even when the derived key is shorter; MD5 yields
                            // 16 bytes and SHA-1 yields 20.
                            key_len = Snmpv3Constants.EncryptProtocol.Define.SnmpPrivKeyLen;
                            break;
                    }
                    System.Buffer.BlockCopy(snmp.V3PrivacyKey, 0, keyPtr, 0, key_len);
                    break;
            }
        }

        /// <summary>
        /// Coded character string of a password is changed into a key for user authentication.
        /// </summary>
        /// <param name="snmp">SNMPv3 instance</param>
        public static int GenerateKeyedHash(SnmpBase snmp)
        {
            // key array size set in hash algorithm
            int ksize;
            // The auth protocol picks the buffer length, and an unknown protocol fails with -1
            // before any stored key is touched.
            switch (snmp.V3AuthProto)
            {
                case Snmpv3Constants.AuthProtocol.SnmpMd5Protocol:
                    ksize = Snmpv3Constants.AuthProtocol.Define.SnmpHmacMd5KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha1Protocol:
                    ksize = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha1KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha256Protocol:
                    ksize = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha256KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha384Protocol:
                    ksize = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha384KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha512Protocol:
                    ksize = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha512KeyLen;
                    break;
                default:
                    return -1;
            }
            // These arrays mainly carry a size: GenerateKu and GenerateKul replace them by
            // reference with their hash outputs, so kulId.Length below is the digest length.
            byte[] kuId = new byte[ksize];
            byte[] kulId = new byte[ksize];

            // Password
            if (V3Util.GenerateKu(System.Text.Encoding.ASCII.GetBytes(snmp.V3AuthPassword), snmp.V3AuthPassword.Length, ref kuId, snmp.V3AuthProto) != 0)
            {
                return -1;
            }
            // Localizing mixes the engine ID into the password key, so the same password yields a
            // different key per engine; V3AuthEngineId must be set before this call.
            if (V3Util.GenerateKul(snmp.V3AuthEngineId, kuId, ref kulId, snmp.V3AuthProto) != 0)
            {
                return -1;
            }
            // V3AuthKey must be at least the digest length, or BlockCopy throws; after any earlier
            // failure it is left unchanged.
            System.Buffer.BlockCopy(kulId, 0, snmp.V3AuthKey, 0, kulId.Length);

            // Privacy, only for a user that has a privacy password
            if (string.IsNullOrEmpty(snmp.V3PrivacyPassword))
            {
                // Returning here leaves V3PrivacyKey as it was and still reports success.
                return 0;
            }
            // The privacy key is derived with the authentication protocol's hash, not a separate
            // one, and the buffers from the auth pass are reused.
            if (V3Util.GenerateKu(System.Text.Encoding.ASCII.GetBytes(snmp.V3PrivacyPassword), snmp.V3PrivacyPassword.Length, ref kuId, snmp.V3AuthProto) != 0)
            {
                // Returning -1 from the privacy pass leaves the new V3AuthKey in place, so a
                // failure here does not undo the auth half.
                return -1;
            }
            if (V3Util.GenerateKul(snmp.V3AuthEngineId, kuId, ref kulId, snmp.V3AuthProto) != 0)
            {
                return -1;
            }
            System.Buffer.BlockCopy(kulId, 0, snmp.V3PrivacyKey, 0, kulId.Length);

            return 0;
        }

        /// <summary>
        /// A hash value which hashed to data is added to Authentication Parameters.
        /// </summary>
        /// <param name="v3GlobalDataMsgFlag">Flags including an authentication flag for an SNMP (V3) version of a packet</param>
        /// <param name="protocol">An authentication protocol type is set</param>
        /// <param name="data">Data to generate a hash value</param>
        /// <param name="snmp">SNMPv3 instance</param>
        public static void GenerateHmac(byte v3GlobalDataMsgFlag, int protocol, byte[] data, SnmpBase snmp)
        {
            // The flag is taken from the argument, not from snmp, so the caller decides whether
            // this message is authenticated.
            if ((v3GlobalDataMsgFlag & Snmpv3Constants.SnmpV3AuthFlag) == 0)
            {
                return;
            }

            switch (protocol)
            {
                case Snmpv3Constants.AuthProtocol.SnmpMd5Protocol:
                    // Each branch follows the same steps: read the stored auth key through
                    // UsmGetKey, compute the HMAC over all of data, then copy only the leading
                    // DigestLen bytes into V3AuthParameters, which truncates the MAC whenever
                    // DigestLen is shorter than the hash.
                    byte[] key_md5 = new byte[Snmpv3Constants.AuthProtocol.Define.SnmpHmacMd5KeyLen];
                    UsmGetKey(ref key_md5, Snmpv3Constants.SnmpAuthKey, snmp);
                    System.Security.Cryptography.HMACMD5 hmacmd5 = new System.Security.Cryptography.HMACMD5(key_md5);
                    byte[] crypt_md5 = hmacmd5.ComputeHash(data);
                    System.Buffer.BlockCopy(crypt_md5, 0, snmp.V3AuthParameters, 0, Snmpv3Constants.AuthProtocol.Define.SnmpHmacMd5DigestLen);
                    // Clear disposes the HMAC object, releasing its copy of the key.
                    hmacmd5.Clear();
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha1Protocol:
                    byte[] key_sha = new byte[Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha1KeyLen];
                    UsmGetKey(ref key_sha, Snmpv3Constants.SnmpAuthKey, snmp);
                    System.Security.Cryptography.HMACSHA1 hmacsha1 = new System.Security.Cryptography.HMACSHA1(key_sha);
                    byte[] crypt_sha = hmacsha1.ComputeHash(data);
                    System.Buffer.BlockCopy(crypt_sha, 0, snmp.V3AuthParameters, 0, Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha1DigestLen);
                    hmacsha1.Clear();
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha256Protocol:
                    byte[] key_sha256 = new byte[Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha256KeyLen];
                    UsmGetKey(ref key_sha256, Snmpv3Constants.SnmpAuthKey, snmp);
                    System.Security.Cryptography.HMACSHA256 hmacsha256 = new System.Security.Cryptography.HMACSHA256(key_sha256);
                    byte[] sha256_container = hmacsha256.ComputeHash(data);
                    System.Buffer.BlockCopy(sha256_container, 0, snmp.V3AuthParameters, 0, Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha256DigestLen);
                    hmacsha256.Clear();
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha384Protocol:
                    byte[] key_sha384 = new byte[Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha384KeyLen];
                    UsmGetKey(ref key_sha384, Snmpv3Constants.SnmpAuthKey, snmp);
                    System.Security.Cryptography.HMACSHA384 hmacsha384 = new System.Security.Cryptography.HMACSHA384(key_sha384);
                    byte[] sha384_container = hmacsha384.ComputeHash(data);
                    System.Buffer.BlockCopy(sha384_container, 0, snmp.V3AuthParameters, 0, Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha384DigestLen);
                    hmacsha384.Clear();
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha512Protocol:
                    byte[] key_sha512 = new byte[Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha512KeyLen];
                    UsmGetKey(ref key_sha512, Snmpv3Constants.SnmpAuthKey, snmp);
                    System.Security.Cryptography.HMACSHA512 hmacsha512 = new System.Security.Cryptography.HMACSHA512(key_sha512);
                    byte[] sha512_container = hmacsha512.ComputeHash(data);
                    System.Buffer.BlockCopy(sha512_container, 0, snmp.V3AuthParameters, 0, Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha512DigestLen);
                    hmacsha512.Clear();
                    break;
                // An unknown protocol writes nothing, so V3AuthParameters keeps its previous
                // bytes.
                default:
                    break;
            }
        }

        /// <summary>
        /// Coded character string of a password is changed into a key for user authentication.
        /// </summary>
        /// <param name="password">Password</param>
        /// <param name="authPrivFlag">Authentication / encryption flag(#SNMP_USMKEY_TYPE_AUTHKEY or #SNMP_USMKEY_TYPE_PRIVKEY)</param>
        /// <param name="snmp">SNMPv3 instance</param>
        public void generate_keyed_hash(string password, byte authPrivFlag, SnmpBase snmp)
        {
            int key_len;
            // Same derivation as GenerateKeyedHash but for one password and with no result value:
            // an unknown protocol or a failed step simply returns with both stored keys unchanged.
            switch (snmp.V3AuthProto)
            {
                case Snmpv3Constants.AuthProtocol.SnmpMd5Protocol:
                    key_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacMd5KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha1Protocol:
                    key_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha1KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha256Protocol:
                    key_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha256KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha384Protocol:
                    key_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha384KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha512Protocol:
                    key_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha512KeyLen;
                    break;
                default:
                    return;
            }
            byte[] kuId = new byte[key_len];
            byte[] kulId = new byte[key_len];

            // password.Length is used as the byte count; ASCII encoding gives one byte per
            // character, so it matches the array length.
            if (V3Util.GenerateKu(System.Text.Encoding.ASCII.GetBytes(password), password.Length, ref kuId, snmp.V3AuthProto) != 0)
            {
                return;
            }
            if (V3Util.GenerateKul(snmp.V3AuthEngineId, kuId, ref kulId, snmp.V3AuthProto) != 0)
            {
                return;
            }

            // Any flag value other than SnmpAuthKey writes the privacy key.
            if (authPrivFlag == Snmpv3Constants.SnmpAuthKey)
            {
                System.Buffer.BlockCopy(kulId, 0, snmp.V3AuthKey, 0, kulId.Length);
            }
            else
            {
                System.Buffer.BlockCopy(kulId, 0, snmp.V3PrivacyKey, 0, kulId.Length);
            }
        }

        /// <summary>
        /// Coded character string of a password is changed into a key for user authentication.
        /// </summary>
        /// <param name="pwdPtr">Coded character string of a password</param>
        /// <param name="pwdLen">Length of coded character string of password</param>
        /// <param name="kuPtr">Key for authentication</param>
        /// <param name="authProto">Authentication protocol</param>
        /// <returns>Time when it is normal 0, it not being normal time is-1</returns>
        private static int GenerateKu(byte[] pwdPtr, int pwdLen, ref byte[] kuPtr, int authProto)
        {
            // The password is repeated to fill exactly 1048576 bytes, written as 1048576 / 64 =
            // 16384 blocks of 64 bytes.
            const uint SNMP_PASSWORD_COUNT = 1048576;
            const uint SNMP_REFERENCE_DATA_LEN = 64;
            var ret_val = 0;

            // reference data
            int i;
            uint j = 0;
            byte[] reference = new byte[SNMP_REFERENCE_DATA_LEN];
            // When the length divides 64 every block is identical, so the reference block is
            // filled once here; for example an 8-byte password is copied 8 times.
            if (SNMP_REFERENCE_DATA_LEN % pwdLen == 0)
            {
                for (i = 0; i * pwdLen < SNMP_REFERENCE_DATA_LEN; ++i)
                {
                    System.Buffer.BlockCopy(pwdPtr, 0, reference, i * pwdLen, pwdLen);
                }
            }
            // calculation
            switch (authProto)
            {
                case Snmpv3Constants.AuthProtocol.SnmpMd5Protocol:
                    var md5 =
                        new System.Security.Cryptography.MD5CryptoServiceProvider();
                    using (var stream = new System.IO.MemoryStream())
                    {
                        // c counts down by 64 from 1048576 and stops exactly at 0 because 64
                        // divides the total.
                        for (uint c = SNMP_PASSWORD_COUNT; c > 0; c -= SNMP_REFERENCE_DATA_LEN)
                        {
                            // Otherwise each block is refilled, with j running on across blocks so
                            // the password continues where the last block stopped; with a 10-byte
                            // password the second block starts at password byte 4, since 64 mod 10
                            // is 4.
                            if (SNMP_REFERENCE_DATA_LEN % pwdLen != 0)
                            {
                                for (i = 0; i < SNMP_REFERENCE_DATA_LEN; i++)
                                {
                                    reference[i] = pwdPtr[j++ % (uint)pwdLen];
                                }
                            }
                            stream.Write(reference, 0, (int)SNMP_REFERENCE_DATA_LEN);
                        }
                        // The whole stream is hashed at once; kuPtr is replaced by the digest
                        // array, so its length becomes the hash size rather than the size the
                        // caller allocated.
                        kuPtr = md5.ComputeHash(stream.ToArray());
                        md5.Clear();
                    }
                    break;

                // This and the remaining branches repeat the MD5 steps with a different hash
                // algorithm.
                case Snmpv3Constants.AuthProtocol.SnmpSha1Protocol:
                    var sha =
                        new System.Security.Cryptography.SHA1CryptoServiceProvider();
                    using (var stream = new System.IO.MemoryStream())
                    {
                        for (uint c = SNMP_PASSWORD_COUNT; c > 0; c -= SNMP_REFERENCE_DATA_LEN)
                        {
                            if (SNMP_REFERENCE_DATA_LEN % pwdLen != 0)
                            {
                                for (i = 0; i < SNMP_REFERENCE_DATA_LEN; i++)
                                {
                                    reference[i] = pwdPtr[j++ % (uint)pwdLen];
                                }
                            }
                            stream.Write(reference, 0, (int)SNMP_REFERENCE_DATA_LEN);
                        }
                        kuPtr = sha.ComputeHash(stream.ToArray());
                        sha.Clear();
                    }
                    break;

                case Snmpv3Constants.AuthProtocol.SnmpSha256Protocol:
                    var sha256 =
                        new System.Security.Cryptography.SHA256CryptoServiceProvider();
                    using (var stream = new System.IO.MemoryStream())
                    {
                        for (uint c = SNMP_PASSWORD_COUNT; c > 0; c -= SNMP_REFERENCE_DATA_LEN)
                        {
                            if (SNMP_REFERENCE_DATA_LEN % pwdLen != 0)
                            {
                                for (i = 0; i < SNMP_REFERENCE_DATA_LEN; i++)
                                {
                                    reference[i] = pwdPtr[j++ % (uint)pwdLen];
                                }
                            }
                            stream.Write(reference, 0, (int)SNMP_REFERENCE_DATA_LEN);
                        }
                        kuPtr = sha256.ComputeHash(stream.ToArray());
                        sha256.Clear();
                    }
                    break;

                case Snmpv3Constants.AuthProtocol.SnmpSha384Protocol:
                    var sha384 =
                        new System.Security.Cryptography.SHA384CryptoServiceProvider();
                    using (var stream = new System.IO.MemoryStream())
                    {
                        for (uint c = SNMP_PASSWORD_COUNT; c > 0; c -= SNMP_REFERENCE_DATA_LEN)
                        {
                            if (SNMP_REFERENCE_DATA_LEN % pwdLen != 0)
                            {
                                for (i = 0; i < SNMP_REFERENCE_DATA_LEN; i++)
                                {
                                    reference[i] = pwdPtr[j++ % (uint)pwdLen];
                                }
                            }
                            stream.Write(reference, 0, (int)SNMP_REFERENCE_DATA_LEN);
                        }
                        kuPtr = sha384.ComputeHash(stream.ToArray());
                        sha384.Clear();
                    }
                    break;

                case Snmpv3Constants.AuthProtocol.SnmpSha512Protocol:
                    var sha512 =
                        new System.Security.Cryptography.SHA512CryptoServiceProvider();
                    using (var stream = new System.IO.MemoryStream())
                    {
                        for (uint c = SNMP_PASSWORD_COUNT; c > 0; c -= SNMP_REFERENCE_DATA_LEN)
                        {
                            if (SNMP_REFERENCE_DATA_LEN % pwdLen != 0)
                            {
                                for (i = 0; i < SNMP_REFERENCE_DATA_LEN; i++)
                                {
                                    reference[i] = pwdPtr[j++ % (uint)pwdLen];
                                }
                            }
                            stream.Write(reference, 0, (int)SNMP_REFERENCE_DATA_LEN);
                        }
                        kuPtr = sha512.ComputeHash(stream.ToArray());
                        sha512.Clear();
                    }
                    break;

                default:
                    // An unknown protocol returns -1 with kuPtr untouched.
                    ret_val = -1;
                    break;
            }

            return ret_val;
        }

        /// <summary>
        /// Key for authentication is regenerated by using SnmpEngineID.
        /// </summary>
        /// <param name="engineId">SnmpEngineID</param>
        /// <param name="ku">Key for authentication</param>
        /// <param name="kul">A place which has acquired back a key for authentication</param>
        /// <param name="authProto">Authentication Protocol</param>
        /// <returns>Time when it is normal 0, it not being normal time is-1</returns>
        private static int GenerateKul(byte[] engineId, byte[] ku, ref byte[] kul, int authProto)
        {
            // ku_len decides how many bytes of ku are used; an unknown protocol returns -1 before
            // any hashing.
            uint ku_len = 0;
            switch (authProto)
            {
                case Snmpv3Constants.AuthProtocol.SnmpMd5Protocol:
                    ku_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacMd5KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha1Protocol:
                    ku_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha1KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha256Protocol:
                    ku_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha256KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha384Protocol:
                    ku_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha384KeyLen;
                    break;
                case Snmpv3Constants.AuthProtocol.SnmpSha512Protocol:
                    ku_len = Snmpv3Constants.AuthProtocol.Define.SnmpHmacSha512KeyLen;
                    break;
                default:
                    return -1;
            }
            // data is ku, then engineId, then ku again; for example a 20-byte ku and a 12-byte
            // engine ID give 20 + 12 + 20 = 52 bytes. ku must hold at least ku_len bytes.
            byte[] data = new byte[(ku_len * 2) + engineId.Length];
            uint total = 0;

            // total tracks the write offset: ku at 0, engineId at ku_len, the second ku at ku_len
            // plus the engine ID length.
            System.Buffer.BlockCopy(ku, 0, data, 0, (int)ku_len);
            total += ku_len;
            System.Buffer.BlockCopy(engineId, 0, data, (int)total, engineId.Length);
            total += (uint)engineId.Length;
            System.Buffer.BlockCopy(ku, 0, data, (int)total, (int)ku_len);

            if (authProto == Snmpv3Constants.AuthProtocol.SnmpMd5Protocol)
            {
                System.Security.Cryptography.MD5CryptoServiceProvider md5 =
                    new System.Security.Cryptography.MD5CryptoServiceProvider();
                // kul is replaced by the digest array, so the caller's preallocated buffer is
                // discarded and the result length is the hash size.
                kul = md5.ComputeHash(data);
                md5.Clear();
            }
            else if (authProto == Snmpv3Constants.AuthProtocol.SnmpSha1Protocol)
            {
                System.Security.Cryptography.SHA1CryptoServiceProvider sha =
                    new System.Security.Cryptography.SHA1CryptoServiceProvider();
                kul = sha.ComputeHash(data);
                sha.Clear();
            }
            else if (authProto == Snmpv3Constants.AuthProtocol.SnmpSha256Protocol)
            {
                System.Security.Cryptography.SHA256CryptoServiceProvider sha256 =
                    new System.Security.Cryptography.SHA256CryptoServiceProvider();
                kul = sha256.ComputeHash(data);
                sha256.Clear();
            }
            else if (authProto == Snmpv3Constants.AuthProtocol.SnmpSha384Protocol)
            {
                System.Security.Cryptography.SHA384CryptoServiceProvider sha384 =
                    new System.Security.Cryptography.SHA384CryptoServiceProvider();
                kul = sha384.ComputeHash(data);
                sha384.Clear();
            }
            else if (authProto == Snmpv3Constants.AuthProtocol.SnmpSha512Protocol)
            {
                System.Security.Cryptography.SHA512CryptoServiceProvider sha512 =
                    new System.Security.Cryptography.SHA512CryptoServiceProvider();
                kul = sha512.ComputeHash(data);
                sha512.Clear();
            }

            // Every protocol that passed the first switch matches one branch above, so reaching
            // this line means kul was set.
            return 0;
        }
    }
}

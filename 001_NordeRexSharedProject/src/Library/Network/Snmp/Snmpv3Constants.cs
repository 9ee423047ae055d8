/*
 * Holds the SNMPv3 and USM values: message flags, the message size limit, security models, hash
 * and cipher lengths, and the usmStats report OIDs. A message's flags octet is built by OR-ing the
 * flag bits. The digest and key lengths set how many bytes the HMAC and privacy code takes or
 * produces for each protocol number. The OID strings pair with the *Id numbers to tell which USM
 * error a report carries.
 */
namespace Library.Network.Snmp
{
	public static class Snmpv3Constants
	{
		public const int SnmpInvalidProtocol = 255;

		/*
		 * msgFlags	ASN.1 type OCTET STRING (SIZE(1)).
		 * This octet string will contain three flags;
		 * reportableFlag, privFlag, and authFlag
		 */
		public const int SnmpV3AuthFlag = 0x01;
		/// <summary>
		/// The flags combine by OR. Authentication, privacy and reportable together give 0x07.
		/// </summary>
		public const int SnmpV3PrivFlag = 0x02;
		public const int SnmpV3ReptFlag = 0x04;
		/// <summary>
		/// Sequence 0x10 OR constructor 0x20 gives 0x30, the same tag as
		/// SnmpConstants.Syntax.Sequence.
		/// </summary>
		public const int SnmpV3AsnSequence = 0x10;
		public const int SnmpV3AsnConstructor = 0x20;

		/*
		 * msgMaxSize	ASN.1 type INTEGER (484..2147483647)
		 * max SNMPv3 message size.
		 */
		public const int SnmpV3MsgMaxSize = 65520;

		/*
		 * SNMP Security models
		 */
		public const int SnmpSecmodelV1 = 1;
		/// <summary>
		/// Security model numbers as carried in msgSecurityModel: 1 is SNMPv1, 2 is SNMPv2c and 3
		/// is the user-based model.
		/// </summary>
		public const int SnmpSecmodelV2 = 2;
		public const int SnmpSecModelUsm = 3;
		public const int SnmpAuthParsLen = 12;
		public const int SnmpAuthKey = 1;
		public const int SnmpPrivKey = 2;
		public const int SnmpEngineidLen = 12;

		/*
		 * SNMP authentication protocols
		 */
		public static class AuthProtocol
		{
			public const int SnmpNoProtocol = 0;
			public const int SnmpMd5Protocol = 1;
			public const int SnmpSha1Protocol = 2;

			public const int SnmpSha256Protocol = 3;
			public const int SnmpSha384Protocol = 4;
			public const int SnmpSha512Protocol = 5;

			public static class Define
			{
				
				/// <summary>
				/// Each digest is the HMAC output cut short. HMAC-SHA1 makes 20 bytes, and 12 of
				/// them are kept. SHA-512 makes 64 bytes, and 48 are kept.
				/// </summary>
				public const int SnmpHmacSha1DigestLen = 12;
				public const int SnmpHmacSha1KeyLen = 20;
				public const int SnmpHmacMd5DigestLen = 12;
				public const int SnmpHmacMd5KeyLen = 16;

				public const int SnmpHmacSha256DigestLen = 24;
				public const int SnmpHmacSha256KeyLen = 32;
				public const int SnmpHmacSha384DigestLen = 32;
				public const int SnmpHmacSha384KeyLen = 48;
				public const int SnmpHmacSha512DigestLen = 48;
				public const int SnmpHmacSha512KeyLen = 64;
			}
		}

		/// <summary>
		/// Block size, in bytes, used when a password is expanded into a key.
		/// </summary>
		public const int UsmLengthKuHashblock = 64;

		public static class EncryptProtocol
		{
			public const int SnmpNoProtocol = 0;
			public const int SnmpDesProtocol = 1;
			public const int SnmpAesProtocol = 2;

			public const int SnmpAes192Protocol = 3;
			public const int SnmpAes256Protocol = 4;
			public const int SnmpTripleDesProtocol = 5;

			public static class Define
			{
				/// <summary>
				/// The privacy parameters field carries an 8-byte salt for both DES and AES. The
				/// AES IV is 16 bytes, so it is built from more than the salt.
				/// </summary>
				public const int SnmpPrivParsLen = 8;

				public const int SnmpDesPrivParsLen = 8;
				public const int SnmpDesBlockLen = 8;
				public const int SnmpDesIvLen = 8;
				public const int SnmpDesKeyLen = 8;
				public const int SnmpTripleDesKeyLen = 24;

				public const int SnmpAesPrivparsLen = 8;
				public const int SnmpAesBlockLen = 16;
				public const int SnmpAesIvLen = 16;

				public const int SnmpPrivSecretLen = 32;
				/// <summary>
				/// 32 bytes is the largest key here, the size of an AES-256 key.
				/// </summary>
				public const int SnmpPrivKeyLen = 32;

			}
		}

		/*
		 *
		 * USM ERROR CONST
		 *
		 */
		public const string UsmStatsUnsupportedSecLevels = "1.3.6.1.6.3.15.1.1.1.0";
		public const string UsmStatsNotInTimeWindows = "1.3.6.1.6.3.15.1.1.2.0";
		public const string UsmStatsUnknownUserNames = "1.3.6.1.6.3.15.1.1.3.0";
		public const string UsmStatsUnknownEngineIDs = "1.3.6.1.6.3.15.1.1.4.0";
		public const string UsmStatsWrongDigests = "1.3.6.1.6.3.15.1.1.5.0";



		public const int SnmpV3AuthKey = 1;
		public const int SnmpV3PrivKey = 2;

		public const int SnmpV3EngineidLen = 12;

		/// <summary>
		/// Each Id is the last arc before ".0" in the matching OID. For example,
		/// "1.3.6.1.6.3.15.1.1.3.0" gives 3, UsmStatsUnknownUserNamesId.
		/// </summary>
		public const int UsmStatsUnsupportedSecLevelsId = 1;
		public const int UsmStatsNotInTimeWindowsId = 2;
		public const int UsmStatsUnknownUserNamesId = 3;
		public const int UsmStatsUnknownEngineIDsId =  4;
		public const int UsmStatsWrongDigestsId = 5;

		/* snmpv3 local user config */
		public const int SnmpUuEntryUsernameFlag = 0x01;
		public const int SnmpUuEntryAuthprotFlag = 0x02;
		public const int SnmpUuEntryPrivprotFlag = 0x03;
	}
}

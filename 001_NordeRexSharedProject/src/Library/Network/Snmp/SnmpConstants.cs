/*
 * Collects the integer codes used to build and read SNMP messages. The masks split a BER
 * identifier octet into its class, constructed bit and tag number. The nested classes hold the
 * error-status, operation, syntax and version codes. SnmpErrors holds result codes for local
 * failures.
 */
namespace Library.Network.Snmp
{
	public static class SnmpConstants
	{
		public const int AsnPrimitive = 0x00;

        /// <summary>
        /// The masks split an identifier octet. For 0x41, 0x41 &amp; ClassMask = 0x40 (AppClass)
        /// and 0x41 &amp; NumMask = 1, which is Syntax.Counter.
        /// </summary>
        public const int NumMask = 0x1F;
		public const int FbitMask = 0x20;
		public const int ClassMask = 0xC0;

		public const int Uniclass = 0x00;
		public const int AppClass = 0x40;
		public const int ConClass = 0x80;
		public const int Priclass = 0xC0;

		/// <summary>
		/// Context-class tags that a varbind carries in place of a value when the object, the
		/// instance or the rest of the view is absent.
		/// </summary>
		public const int NoSuchObject = 0x80;
		public const int NoSuchInstance = 0x81;
		public const int EndofMibView = 0x82;

		/// <summary>
		/// Access levels for a MIB object: read-only, read-write, write-only and not-accessible.
		/// </summary>
		public const int SnmpRo = 0x00;
		public const int SnmpRw = 0x01;
		public const int SnmpWo = 0x02;
		public const int SnmpNa = 0x03;

		public const int SnmpMandatory = 0x00;
		public const int SnmpOptional = 0x01;
		public const int SnmpObsolete = 0x02;

		public const int SnmpPortNum = 0xA1;    // 161

		public  static class ErrorStatus
		{
			public const int NoError = 0x00;
			public const int TooBig = 0x01;
			public const int NoSuchName = 0x02;
			public const int BadValue = 0x03;
			public const int ReadOnly = 0x04;
			public const int GenErr = 0x05;
			public const int NoAccess = 0x06;
			public const int WrongType = 0x07;
			public const int WrongLength = 0x08;
			public const int WrongEncoding = 0x09;
			public const int WrongValue = 0x0A;
			public const int NoCreation = 0x0B;
			public const int InconsistentValue = 0x0C;
			public const int ResourceUnavailable = 0x0D;
			public const int CommitFailed = 0x0E;
			public const int UndoFailed = 0x0F;
			public const int NotWritable = 0x11;
			public const int InconsistentName = 0x12;
		}

		public  static class Operation
		{
			/// <summary>
			/// Each value is the low bits of a context-class constructed PDU tag. Get maps to 0xA0,
			/// GetNext to 0xA1 and GetBulk to 0xA5.
			/// </summary>
			public const int Get = 0x00;
			public const int GetNext = 0x01;
			public const int GetResp = 0x02;
			public const int Set = 0x03;
			public const int SetResp = -1;
			public const int GetBulk = 0x05;
			public const int Report = 0x08;
		}

		public  static class Syntax
		{
			public const int Boolean = 0x01;
			public const int Integer = 0x02;
			public const int OctetString = 0x04;
			public const int NullTag = 0x05;
			public const int ObjectIdentifier = 0x06;

			/// <summary>
			/// Sequence is universal tag 0x10 with the constructed bit 0x20 set. The values from
			/// 0x40 up are application-class tags.
			/// </summary>
			public const int Sequence = 0x30;
			public const int IpAddress = 0x40;
			public const int Counter = 0x41;
			public const int Gauge = 0x42;
			public const int Timeticks = 0x43;
			public const int SnmpOpaque = 0x44;
			public const int Counter64 = 0x46;
		}

		public  static class Version
		{
			/// <summary>
			/// These are the version numbers written in the message, so SNMPv3 is 3 and not 2.
			/// </summary>
			public const int V1 = 0;
			public const int V2C = 1;
			public const int V3 = 3;
		}
	}

	/// <summary>
	/// Every failure code here is negative, and NoError is zero. The -101 to -105 codes follow the
	/// order of the usmStats OIDs in Snmpv3Constants.
	/// </summary>
	public static class SnmpErrors
	{
		
		public const int NoError = 0;
		public const int ConnectionError = -1;
		public const int EncodeError = -2;
		public const int DecodeError = -3;
		public const int UnSupported = -4;

		public const int StringSizeError = -10;
		public const int TypeMismatchError = -11;

		public const int NoSnmpMess = -12;
		public const int InternalError = -99;

		public const int UsmStatsUnsupportedSecLevels = -101;
		public const int UsmStatsNotInTimeWindows = -102;
		public const int UsmStatsUnknownUserNames = -103;
		public const int UsmStatsUnknownEngineIDs = -104;
		public const int UsmStatsWrongDigests = -105;
	}
}

// Names this folder uses that nothing defined. Where SnmpConstants, SnmpErrors or Snmpv3Constants
// already hold a value of the same meaning, the callers use it from there; only what has no such
// counterpart is written here, or, for the two wrapper result enums, takes its value from there.
namespace Library.Network.Snmp
{
    /// <summary>
    /// SnmpManager result codes that SnmpErrors has no entry for. They are negative like the
    /// SnmpErrors codes, so they never meet the SNMP error statuses (0x00 to 0x12) that Load also
    /// returns, and they are not -1, which the wrappers read as "no answer, try again".
    /// </summary>
    internal static class Define
    {
        /// <summary>
        /// No variable binding was registered, so there was nothing to send.
        /// </summary>
        public const int SNMP_ERR_PARAMETER = -5;
        /// <summary>
        /// The v3 keys could not be made from the passwords.
        /// </summary>
        public const int SNMP_ERR_PASSWORD = -6;
    }

    /// <summary>
    /// The BER decoders return SnmpErrors.NoError (0) when they succeed and this value when they
    /// fail, as their documentation gives it (=0:正常 =5:異常).
    /// </summary>
    internal static class OidDecodeConst
    {
        public const int BerErrDecode = 5;
    }

    /// <summary>
    /// Result of OidDecodeV3.BerDecodeV3. OidDecode.BerDecode passes it back as its own result,
    /// so a failure has the decoder's failure value.
    /// </summary>
    internal enum SNMPSTS
    {
        SNMPSTS_ERROR = OidDecodeConst.BerErrDecode
    }

    /// <summary>
    /// Identifier octets (X.690, RFC 1442) the encoder knows that SnmpConstants.Syntax does not
    /// list.
    /// </summary>
    internal enum BerTags
    {
        /// <summary>
        /// Universal tag 0, reserved for the encoding rules; a binding whose syntax was never set
        /// carries it, and the encoder writes no value for it.
        /// </summary>
        Ber = 0x00,
        BitString = 0x03,
        Enum = 0x0A,
        Unsigned32 = SnmpConst.SNMP_SYNTAX_UINT32
    }

    /// <summary>
    /// Binding syntaxes without a SnmpConstants.Syntax entry, and the size of an IPv4 address.
    /// </summary>
    internal static class SnmpConst
    {
        /// <summary>
        /// [APPLICATION 7], UInteger32 of RFC 1442. It must differ from Gauge (0x42), which shares
        /// the switches with it.
        /// </summary>
        public const int SNMP_SYNTAX_UINT32 = 0x47;
        /// <summary>
        /// [APPLICATION 10] and [APPLICATION 11], the 64-bit integers that agents carry inside
        /// Opaque.
        /// </summary>
        public const int SNMP_SYNTAX_INT64 = 0x4A;
        public const int SNMP_SYNTAX_UINT64 = 0x4B;
        /// <summary>
        /// Bytes of an IpAddress value.
        /// </summary>
        public const int SNMP_SIZE_SYNTAX_IPADDR = 4;
    }

    /// <summary>
    /// Binding syntax and status the wrapper gives a value it cannot read. -1 is no BER tag, so no
    /// received binding has this syntax.
    /// </summary>
    internal enum ValueType
    {
        ERROR = -1
    }

    /// <summary>
    /// Syntaxes of SnmpManagerSingleWrapper's value conversion that SnmpConstants.Syntax does not
    /// list.
    /// </summary>
    internal enum ESnmpMibDataType
    {
        /// <summary>
        /// Integer32 is sent with the INTEGER tag (0x02), which the Integer case already takes, so
        /// this member only needs a value of its own; -1 is no BER tag.
        /// </summary>
        Integer32 = -1,
        Unsigned32 = SnmpConst.SNMP_SYNTAX_UINT32
    }

    /// <summary>
    /// SnmpManagerWrapper's result codes and binding statuses. The report codes are the ones its
    /// CheckReport gives for the USM report OIDs. The two reports that clear the engine id and try
    /// again, and end a batch early, are the time window and the unknown engine id, the same pair
    /// (-102, -104) that SnmpManagerSingleWrapper treats so.
    /// </summary>
    internal enum ReturnType
    {
        ERROR_STS_OK = SnmpErrors.NoError,
        /// <summary>
        /// No usable answer; the callers fall back to the other version or retry on this value only.
        /// </summary>
        ERROR_VALUE = SnmpErrors.ConnectionError,
        /// <summary>
        /// Nothing was tried, for example with no SNMP version enabled.
        /// </summary>
        EXCEPTION = SnmpErrors.InternalError,
        NO_SUCH_OBJECT = SnmpConstants.NoSuchObject,
        NO_SUCH_INSTANCE = SnmpConstants.NoSuchInstance,
        END_OF_MIB_VIEW = SnmpConstants.EndofMibView,
        REPORT_MESSAGE_FORMAT_ERROR = SnmpErrors.UsmStatsUnsupportedSecLevels,
        REPORT_MESSAGE_NOT_IN_WINDOW_TIME = SnmpErrors.UsmStatsNotInTimeWindows,
        REPORT_ENGINE_ID_ERROR = SnmpErrors.UsmStatsUnknownUserNames,
        REPORT_AUTHORIZATION_ERROR = SnmpErrors.UsmStatsUnknownEngineIDs,
        REPORT_AUTHENTICATION_ERROR = SnmpErrors.UsmStatsWrongDigests
    }

    /// <summary>
    /// SnmpManagerSingleWrapper's result codes and binding statuses. The report codes follow its
    /// CheckReport table.
    /// </summary>
    internal enum ESnmpMibStatus
    {
        Noraml = SnmpErrors.NoError,
        /// <summary>
        /// A report whose OID is not in the table, as SnmpManagerWrapper gives -99 for it.
        /// </summary>
        Nothing = SnmpErrors.InternalError,
        NoSuchObject = SnmpConstants.NoSuchObject,
        NoSuchInstance = SnmpConstants.NoSuchInstance,
        EndOfMibView = SnmpConstants.EndofMibView,
        /// <summary>
        /// Given to a Sequence value, which a binding cannot hold; like the statuses above it is
        /// named after a tag and has that tag's value.
        /// </summary>
        IpAddress = SnmpConstants.Syntax.IpAddress,
        Unsupport = SnmpErrors.UsmStatsUnsupportedSecLevels,
        SecurityLevel = SnmpErrors.UsmStatsNotInTimeWindows,
        UserName = SnmpErrors.UsmStatsUnknownUserNames,
        EngineId = SnmpErrors.UsmStatsUnknownEngineIDs,
        Authentication = SnmpErrors.UsmStatsWrongDigests
    }
}

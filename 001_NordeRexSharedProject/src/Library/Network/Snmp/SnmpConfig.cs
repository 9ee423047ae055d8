/*
 * Holds user-set SNMP settings: version switches, port, timeout, retransmits, bulk repetitions,
 * communities and SNMPv3 credentials. When KeyType is Default, the username, auth protocol,
 * privacy protocol, password and context setters discard the incoming value and store a fixed
 * value. Setting KeyType to Default pushes those fixed values into the fields at once. The two hex
 * key string setters accept only certain lengths, turn the text into byte arrays and size each
 * array to match.
 */
#region

using System;

#endregion

namespace Library.Network.Snmp
{
    public class SnmpConfig
    {
        /// <summary>
        /// Default means fixed credentials, Password means keys come from the password strings, and
        /// BinaryKey means keys come from the hex key strings.
        /// </summary>
        public enum SnmpV3KeyType
        {
            Default,
            Password,
            BinaryKey
        }

        private string _userName = string.Empty;
        private int _v3AuthProto = 1;
        private int _v3PrivacyProto = 1;
        /// <summary>
        /// Starts as Password, so the field initializers above are not overridden by the Default
        /// rules.
        /// </summary>
        private SnmpV3KeyType _keyType = SnmpV3KeyType.Password;
        private string _authenticationPassword = string.Empty;
        private string _privacyPassword = string.Empty;
        private string _authenticationBinaryKeyString;

        public byte[] AuthenticationBinaryKey = new byte[20];
        public byte[] PrivacyBinaryKey = new byte[20];
        private string _privacyBinaryKeyString;
        private string _contextName = string.Empty;

        public bool UseBulk { get; set; } = true;

        public bool Snmpv3Enable { get; set; }

        public bool Snmpv1Enable { get; set; } = true;

        public int SnmpVer { get; set; }

        public int SnmpPort { get; set; } = SnmpConstants.SnmpPortNum;

        public int MaxRepetitions { get; set; } = 10;

        public int Timeout { get; set; } = 3000;

        public int Retransmits { get; set; } = 3;

        public string WriteCommunity { get; set; } = "internal";

        public string ReadCommunity { get; set; } = "public";

        public byte[] EngineId { get; set; } = new byte[12];

        public int V3AuthEngineBoots { get; set; }

        public int V3AuthEngineTime { get; set; }

        /// <summary>
        /// While KeyType is Default, the setter stores the given value and then overwrites it with
        /// "admin", so assignments made in that mode have no effect.
        /// </summary>
        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;

                if (KeyType != SnmpV3KeyType.Default)
                {
                    return;
                }

                _userName = "admin";
            }
        }

        public int V3AuthProto
        {
            get => _v3AuthProto;
            set
            {
                _v3AuthProto = value;

                if (KeyType != SnmpV3KeyType.Default)
                {
                    return;
                }

                _v3AuthProto = 1;
            }
        }

        public int V3PrivacyProto
        {
            get => _v3PrivacyProto;
            set
            {
                _v3PrivacyProto = value;

                if (KeyType != SnmpV3KeyType.Default)
                {
                    return;
                }

                _v3PrivacyProto = 1;
            }
        }

        /// <summary>
        /// The field is stored before the check, so the setters called below already see Default
        /// and store their fixed values.
        /// </summary>
        public SnmpV3KeyType KeyType
        {
            get => _keyType;
            set
            {
                _keyType = value;

                if (KeyType != SnmpV3KeyType.Default)
                {
                    return;
                }

                // Only the auth protocol is reset here; V3PrivacyProto keeps whatever value it had
                // when the type switched to Default.
                V3AuthProto = 1;
                AuthenticationPassword = "access";
                PrivacyPassword = "access";
                UserName = "admin";
                ContextName = string.Empty;
            }
        }

        public string AuthenticationPassword
        {
            get => _authenticationPassword;
            set
            {
                _authenticationPassword = value;

                if (KeyType != SnmpV3KeyType.Default)
                {
                    return;
                }

                _authenticationPassword = "access";
            }
        }

        public string PrivacyPassword
        {
            get => _privacyPassword;
            set
            {
                _privacyPassword = value;

                if (KeyType != SnmpV3KeyType.Default)
                {
                    return;
                }

                _privacyPassword = "access";
            }
        }

        /// <summary>
        /// Accepts 32, 40 or 64 hex characters, giving 16, 20 or 32 key bytes. Any other length is
        /// ignored, and the previous string and key stay. A null value throws
        /// NullReferenceException.
        /// </summary>
        public string AuthenticationBinaryKeyString
        {
            get => _authenticationBinaryKeyString;
            set
            {
                if (value.Length != 64 && value.Length != 40 && value.Length != 32)
                {
                    return;
                }

                _authenticationBinaryKeyString = value;

                if (_authenticationBinaryKeyString.Length == 40)
                {
                    AuthenticationBinaryKey = new byte[20];
                }
                else if (_authenticationBinaryKeyString.Length == 32)
                {
                    AuthenticationBinaryKey = new byte[16];
                }
                else if (_authenticationBinaryKeyString.Length == 64)
                {
                    AuthenticationBinaryKey = new byte[32];
                }

                // Each pair of characters is read as one hex byte; for example, "0A1F" gives bytes
                // 10 and 31. A non-hex pair makes Convert.ToInt32 throw FormatException after the
                // string and a new, partly filled array have already been stored.
                for (var i = 0; i < (_authenticationBinaryKeyString.Length) / 2; i++)
                {
                    var sTmp = _authenticationBinaryKeyString.Substring(i * 2, 2);
                    AuthenticationBinaryKey[i] = (byte) (Convert.ToInt32(sTmp, 16));
                }
            }
        }

        /// <summary>
        /// Accepts only 32 or 40 hex characters, giving 16 or 20 bytes; any other length leaves the
        /// previous string and key unchanged.
        /// </summary>
        public string PrivacyBinaryKeyString
        {
            get => _privacyBinaryKeyString;
            set
            {
                if (value.Length != 40 && value.Length != 32)
                {
                    return;
                }

                _privacyBinaryKeyString = value;

                // The length check above leaves only 40 or 32 here, so the false branch always
                // means 16 bytes.
                PrivacyBinaryKey = _privacyBinaryKeyString.Length == 40 ? new byte[20] : new byte[16];

                for (var i = 0; i < (_privacyBinaryKeyString.Length) / 2; i++)
                {
                    var sTmp = _privacyBinaryKeyString.Substring(i * 2, 2);
                    PrivacyBinaryKey[i] = (byte) (Convert.ToInt32(sTmp, 16));
                }
            }
        }

        public string ContextName
        {
            get => _contextName;
            set
            {
                _contextName = value;

                if (KeyType != SnmpV3KeyType.Default)
                {
                    return;
                }

                _contextName = string.Empty;
            }
        }

        public int NonRepeaters { get; set; }
    }
}

/*
 * Holds one SNMP variable binding in two halves: values to send, filled from an OidData by Set,
 * and received values, copied back into an OidData by Get. Both methods branch on the syntax code;
 * octet strings and IP addresses travel in OctStr buffers, the numeric syntaxes as an object, and
 * object identifiers as strings. Opaque, null, SNMP_SYNTAX_INT64 and SNMP_SYNTAX_UINT64 carry no
 * value in either direction.
 */
using System;

namespace Library.Network.Snmp
{
    public class VariableBindings
    {
        /// <summary>
        /// Both OctStr buffers are created up front so Set and Get can call into them without null
        /// checks.
        /// </summary>
        public VariableBindings()
        {
            RcvSyntax = 0;
            OctetString = new OctStr();
            RcvOctetString = new OctStr();
        }

        public string InstanceOid { get; set; }

        public string ValueOid { get; set; }

        public int Syntax { get; set; }

        public int RcvSyntax { get; set; }

        public string RcvInstanceOid { get; set; }

        public string RcvValueOid { get; set; }

        public OctStr OctetString;
        public int MessLen;

        public OctStr RcvOctetString;

        public object IntVal { get; set; }

        public object RcvIntVal { get; set; }

        public bool Set(OidData data)
        {
            Syntax = data.Syntax;
            InstanceOid = data.Oid;

            switch (Syntax)
            {
                case SnmpConstants.Syntax.OctetString:
                    // A non-empty HexValue takes precedence over Ostring.
                    if (String.IsNullOrEmpty(data.HexValue))
                    {
                        // A null Ostring is replaced with an empty string and written back into
                        // data, so the caller's object changes as a side effect.
                        data.Ostring = data.Ostring ?? string.Empty;
                        OctetString.SetString(data.Ostring);
                    }
                    else
                    {
                        OctetString.SetHex(data.HexValue);
                    }
                    break;
                case SnmpConstants.Syntax.ObjectIdentifier:
                    ValueOid = data.Ostring;
                    break;
                case SnmpConstants.Syntax.IpAddress:
                    OctetString.SetBuffer(SnmpConst.SNMP_SIZE_SYNTAX_IPADDR);
                    if (data.Size != SnmpConst.SNMP_SIZE_SYNTAX_IPADDR)
                    {
                        var pos = data.Ostring.IndexOf('.');
                        int beg = 0;
                        int end = 0;
                        var buf = OctetString.ToArray();
                        while (pos != -1)
                        {
                            var tmpStr = data.Ostring.Substring(beg, pos - beg);
                            buf[end] = byte.Parse(tmpStr);
                            beg = pos + 1;
                            end++;
                            pos = data.Ostring.IndexOf('.', beg);
                        }
                        buf[end] = byte.Parse(data.Ostring.Substring(beg));
                    }
                    break;
                case SnmpConstants.Syntax.Integer:
                case SnmpConstants.Syntax.Counter:
                case SnmpConstants.Syntax.Gauge:
                case SnmpConstants.Syntax.Timeticks:
                case SnmpConst.SNMP_SYNTAX_UINT32:
                case SnmpConstants.Syntax.Counter64:
                    // IntVal receives data.IntValue as is, with no conversion by syntax.
                    IntVal = data.IntValue;
                    break;
                case SnmpConstants.Syntax.SnmpOpaque:
                    break;
                case SnmpConst.SNMP_SYNTAX_INT64:
                    break;
                case SnmpConst.SNMP_SYNTAX_UINT64:
                    break;
                case SnmpConstants.Syntax.NullTag:
                    break;
                default:
                    break;
            }
            // The result is true for every syntax, including unhandled ones.
            return true;
        }

        public void Get(ref OidData data)
        {
            // Oid and Syntax are always overwritten; other fields of data keep their old values
            // unless the chosen branch sets them.
            data.Oid = RcvInstanceOid;
            data.Syntax = RcvSyntax;
            switch (RcvSyntax)
            {
                case SnmpConstants.Syntax.OctetString:
                    // Size is the byte count here.
                    data.Size = RcvOctetString.Length;
                    data.Ostring = RcvOctetString.GetString();
                    data.OstringByte = RcvOctetString.ToArray();
                    break;
                case SnmpConstants.Syntax.IpAddress:
                    data.Ostring = string.Empty;
                    // A received address of the wrong length yields an empty string and Size 0
                    // instead of an error.
                    if (RcvOctetString.Length != SnmpConst.SNMP_SIZE_SYNTAX_IPADDR)
                    {
                        data.Size = 0;
                        break;
                    }
                    var rcvOctetStr = RcvOctetString.ToArray();
                    var i = 0;
                    for (; i < RcvOctetString.Length - 1; i++)
                    {
                        data.Ostring += rcvOctetStr[i].ToString();
                        data.Ostring += ".";
                    }
                    data.Ostring += rcvOctetStr[i].ToString();

                    data.Size = data.Ostring.Length;
                    data.OstringByte = RcvOctetString.ToArray();
                    break;
                case SnmpConstants.Syntax.Integer:
                case SnmpConstants.Syntax.Counter:
                case SnmpConstants.Syntax.Gauge:
                case SnmpConstants.Syntax.Timeticks:
                case SnmpConst.SNMP_SYNTAX_UINT32:
                case SnmpConstants.Syntax.Counter64:
                    data.IntValue = RcvIntVal;
                    // Ostring is cleared but Size is left as it was in the numeric case.
                    data.Ostring = string.Empty;
                    break;
                case SnmpConstants.Syntax.ObjectIdentifier:
                    data.Ostring = RcvValueOid;
                    data.Size = data.Ostring.Length;
                    break;
                case SnmpConstants.Syntax.SnmpOpaque:
                    break;
                case SnmpConst.SNMP_SYNTAX_INT64:
                    break;
                case SnmpConst.SNMP_SYNTAX_UINT64:
                    break;
                case SnmpConstants.Syntax.NullTag:
                    break;
                default:
                    break;
            }
        }
    }
}

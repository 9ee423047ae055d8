/*
 * Carries one SNMP variable between an OidData and the rest of the SNMP code. Set copies an
 * outgoing OID, syntax and value into this object, choosing the field by syntax. Get copies a
 * received OID, syntax and value back into an OidData. The received values are read from
 * StrRetOid, RetSyntax, StrRetDoid, RetIntVal and RetStr; this class itself only sets them in the
 * constructor.
 */
namespace Library.Network.Snmp
{
    public class OidMess
    {
        /// <summary>
        /// Both octet strings are created here, so Set and Get can use Str and RetStr without
        /// creating them first.
        /// </summary>
        public OidMess()
        {
            RetSyntax	 = 0;

            Str			 = new OctStr();
            RetStr		 = new OctStr();
        }

        /// <summary>
        /// Always returns true. For OctetString, a non-empty HexValue takes precedence over
        /// Ostring.
        /// </summary>
        public bool Set(OidData data)
        {
            Syntax		= data.Syntax;
            StrOid		= data.Oid;

            switch(Syntax)
            {
                case SnmpConstants.Syntax.OctetString: 
                    if(string.IsNullOrEmpty(data.HexValue))
                    {
                        Str.SetString(data.Ostring);
                    }
                    else
                    {
                        Str.SetHex(data.HexValue);
                    }
                    break;
                case SnmpConstants.Syntax.ObjectIdentifier: StrDoid = data.Ostring;	break;
                case SnmpConstants.Syntax.IpAddress:
                    Str.SetBuffer(4);

                    if(data.Size != 4)
                    {
                        string ss;
                        int pos = data.Ostring.IndexOf('.');
                        int st=0,strno = 0;
                        byte[] cha_ptr = Str.ToArray();
                        while(pos != -1)
                        {
                            ss = data.Ostring.Substring(st, pos - st);
                            cha_ptr[strno] = byte.Parse(ss);
                            st = pos + 1;
                            strno ++;
                            pos = data.Ostring.IndexOf('.', st);
                        }
                        ss = data.Ostring.Substring(st);
                        cha_ptr[strno] = byte.Parse(ss);
                    }
                    break;
                case SnmpConstants.Syntax.Integer:
                case SnmpConstants.Syntax.Counter:
                case SnmpConstants.Syntax.Gauge:
                case SnmpConstants.Syntax.Timeticks:
                // The same IntVal holds the value for all five integer syntaxes.
                case SnmpConstants.Syntax.Counter64: IntVal = data.IntValue;		break;
                case (int)BerTags.BitString:
                case SnmpConstants.Syntax.NullTag:
                case SnmpConstants.Syntax.SnmpOpaque:
                case 69:
                case SnmpConstants.EndofMibView:					break;
                default:					break;
            }
            return true;
        }

        /// <summary>
        /// Fields are written through data. Syntaxes not listed leave everything except Oid and
        /// Syntax as it was.
        /// </summary>
        public void Get(ref OidData data)
        {
            data.Oid = StrRetOid;
            data.Syntax = RetSyntax;
            switch(RetSyntax)
            {
                case SnmpConstants.Syntax.OctetString:
                    data.Size = RetStr.Length;
                    data.Ostring = RetStr.GetString();
                    data.OstringByte = RetStr.ToArray();
                    break;
                case SnmpConstants.Syntax.IpAddress:
                    data.Ostring = string.Empty;
                    if(RetStr.Length != 4)
                    {
                        data.Size = 0;
                    }
                    else
                    {
                        byte[] bytevalue = RetStr.ToArray();
                        int	ii = 0;
                        for( ; ii<RetStr.Length - 1; ii++)
                        {
                            data.Ostring += bytevalue[ii].ToString();
                            data.Ostring += ".";
                        }
                        data.Ostring += bytevalue[ii].ToString();
                        data.Size = data.Ostring.Length;
                        data.OstringByte = RetStr.ToArray();
                    }
                    break;
                case SnmpConstants.Syntax.Integer:
                case SnmpConstants.Syntax.Counter:
                case SnmpConstants.Syntax.Gauge:
                case SnmpConstants.Syntax.Timeticks:
                case SnmpConstants.Syntax.Counter64:
                    // Ostring is cleared so it holds no text from an earlier call.
                    data.IntValue = RetIntVal;
                    data.Ostring = string.Empty;
                    break;
                case SnmpConstants.Syntax.ObjectIdentifier:
                    data.Ostring = StrRetDoid;
                    // Size here is the character count of the OID text.
                    data.Size = data.Ostring.Length;
                    break;
                case (int)BerTags.BitString:			break;
                case SnmpConstants.Syntax.NullTag:		break;
                case SnmpConstants.Syntax.SnmpOpaque:		break;
                case 69:	break;
                default:
                    break;
            }
        }

        //パブリック変数
        public	string		StrOid { get; set; }		//オブジェクトIDの文字列
        public	string		StrDoid { get; set; }	//object型の文字列
        public	int			Syntax { get; set; }		//セットするデータのsyntax
        public	int			RetSyntax { get; set; }	//帰ってきたデータのsyntax
        public	string		StrRetOid { get; set; }	//返ってきたオブジェクトIDの文字列
        public	string 		StrRetDoid { get; set; }	//文字列オブジェクトIds
        public	object		IntVal { get; set; }		//setするデータ
        public	object		RetIntVal { get; set; }	//getするデータ
        public	OctStr		Str;		//set用オクテットストリング
        public	int			MessLen;	//送るメッセージの長さ
        public	OctStr		RetStr;		//受け取った、値のオクテットストリング
    }
}

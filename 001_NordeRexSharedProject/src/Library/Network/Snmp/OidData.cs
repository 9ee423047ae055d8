using System.Linq;

namespace Library.Network.Snmp {
    /// <summary>
    /// オブジェクトデータクラス
    /// </summary>
    [System.Serializable]
    public class OidData {
        private string _oid;
        /// <summary>
        /// 文字列データを取得/設定します。
        /// </summary>
        public string Ostring { get; set; }
        /// <summary>
        /// サイズデータを取得/設定します。
        /// </summary>
        public int Size {
            get; set;
        }
        /// <summary>
        /// データ種別を取得/設定します。
        /// </summary>
        public int Syntax {
            get; set;
        }
        /// <summary>
        /// バイトデータ配列を取得/設定します。
        /// </summary>
        public byte[] OstringByte { get; set; }

        public string StringValue {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OidData() {
            // Syntax starts at 5 so an entry that never has a tag assigned reads as null-typed.
            Syntax = SnmpConstants.Syntax.NullTag;
        }

        /// <summary>
        /// OIDデータを取得/設定します。
        /// </summary>
        public string Oid {
            get {
                return _oid;
            }
            set {
                _oid = value;
                // Throws on a null value, and int.Parse throws on any non-numeric or empty
                // component, so "1.3.6" works but "1..3" does not.
                var words = _oid.Split('.');
                OidArray = words.Select(int.Parse).ToArray();
            }
        }
        /// <summary>
        /// OIDの数値配列データを取得/設定します。
        /// </summary>
        public int[] OidArray { get; private set; }

        /// <summary>
        /// 16進文字列データを取得/設定します。
        /// </summary>
        public string HexValue { get; set; }
        /// <summary>
        /// ステータスを取得/設定します。
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// バイナリデータを取得/設定します。
        /// </summary>
        public object IntValue { get; set; }
    }
}

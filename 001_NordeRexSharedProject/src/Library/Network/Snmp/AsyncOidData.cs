using System.Collections.Generic;

// ReSharper disable InconsistentNaming

namespace Library.Network.Snmp {
    /// <summary>
    /// オブジェクト取得処理用クラス
    /// </summary>
    public class AsyncOidData {
        /// <summary>
        /// Holds one OidData per decoded variable binding, in the order they appear in the reply.
        /// </summary>
        private readonly List<OidData> _list;
        /// <summary>
        /// アドレスを取得/設定します。
        /// </summary>
        public string Address {
            get; set;
        }

        /// <summary>
        /// 受信データ数を取得します。
        /// </summary>
        public int Count {
            get {
                return _list.Count;
            }
        }
        /// <summary>
        /// エラーステータスを取得/設定します。
        /// </summary>
        public int ErrSts {
            get; set;
        }
        /// <summary>
        /// エラーデータ番号を取得/設定します。
        /// </summary>
        public int ErrIdx {
            get; set;
        }
        /// <summary>
        /// コンストラクター
        /// </summary>
        public AsyncOidData() {
            ErrIdx = 0;
            ErrSts = 0;
            _list = new List<OidData>();
        }
        /// <summary>
        /// データを初期化します。
        /// </summary>
        public void Clear() {
            // Resets the error fields as well as the list so a reused object does not carry over a
            // previous reply's status.
            ErrIdx = 0;
            ErrSts = 0;
            _list.Clear();
        }
        /// <summary>
        /// OIDデータを追加します。
        /// </summary>
        /// <param name="data">OIDデータ</param>
        public void Add(OidData data) {
            _list.Add(data);
        }
        /// <summary>
        /// 指定したインデックスのOIDデータを取得します。
        /// </summary>
        /// <param name="i">インデックス</param>
        /// <returns>OIDデータ</returns>
        public OidData GetValue(int i) {
            // Out-of-range indexes give null rather than throwing; a negative index still throws
            // from the list.
            if(_list.Count > i) {
                return _list[i];
            }
            return null;
        }
    }
}

/*
 * Sends SNMP requests to devices and reads their replies over UDP, keeping all request and reply
 * state in one SnmpBase object: version, communities, v3 keys and engine data, variable bindings,
 * operation, request id and the last error status. Callers set that state with the setters and
 * then start one of four exchange styles. Load and Loadv3 send one request and block for one
 * reply. The broadcast loads send once and collect every reply into _asyncList. LoadAsync awaits a
 * single reply on a pool task. AsyncLoad leaves a receive callback per request and counts pending
 * requests, so async2_wait releases once all are answered or the timer closes the rest. Every
 * reply is decoded back into the same SnmpBase, and _asyncList also serves as the lock for the
 * callback path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using System.Threading.Tasks;

namespace Library.Network.Snmp
{
    /// <summary>
    /// One SnmpBase lives for the whole object, so every request reads and changes the same
    /// bindings, request id, v3 engine data and error status; calls that overlap in time share that
    /// state.
    /// </summary>
    public class SnmpManager : IDisposable
    {
        #region メンバー変数
        /// <summary>
        ///  SNMPベースヘッダーへのポインター
        /// </summary>
        readonly SnmpBase   _snmp;
        #endregion

        #region プロパティ
        /// <summary>
        /// デバイスIPアドレス
        /// </summary>
        public string IpAddress { private get; set; }

        /// <summary>
        /// 非同期ポーリング時の非同期コールバック
        /// </summary>
        public bool AsyncCallback { private get; set; }

        /// <summary>
        /// デバイスからの応答タイムアウト時間
        /// </summary>
        public int ReceiveTimeout { private get; set; }

        /// <summary>
        /// 利用するNICのIPアドレスを指定
        /// </summary>
        public string SpecifyNicIpAddress { private get; set; }
        #endregion

        #region 外部インターフェース関数
        /// <summary>
        /// SNMPオブジェクトのバインディング内容を取得(インデックス参照)
        /// </summary>
        /// <returns></returns>
        public VariableBindings GetVariableBindings(int i)
        {
            // Passes straight to SnmpBase; after an exchange the binding also carries decoded
            // reply data such as RcvSyntax, which Setmain compares with Syntax.
            return _snmp.GetVariableBindings(i);
        }

        /// <summary>
        /// SNMPオブジェクトのバインディング数を取得
        /// </summary>
        /// <returns></returns>
        public int GetVariableBindingsCount()
        {
            // Load, AsyncLoad, LoadAsync and the broadcast loads treat a count of zero as nothing
            // to send and return before touching the network.
            return _snmp.GetVariableBindingsCount();
        }
        #endregion
        /// <summary>
        /// SNMPエージェントへ要求送信完了用のタスクのメンバー
        /// </summary>
        private TaskCompletionSource<bool> _async2Completion = new TaskCompletionSource<bool>();

        #region プロパティ
        /// <summary>
        /// SNMP送信ポート番号
        /// </summary>
        public int SnmpPort { get; set; } = SnmpConstants.SnmpPortNum;
        #endregion

        /// <summary>
        /// 応答データ(broadcast/非同期)のリスト
        /// </summary>
        private readonly List<AsyncOidData> _asyncList;

        /// <summary>
        /// 応答待ちのSNMP要求の件数
        /// </summary>
        int _async2SendCount;
        /// <summary>
        /// One-shot System.Timers.Timer created by NewTimer from Async2SendInit. AsyncSnmpManager
        /// adds a close handler for each request and starts it, and ReceiveCallback stops it when
        /// the pending count reaches zero.
        /// </summary>
        Timer _async2WaitTimer;
        /// <summary>
        /// 非同期受信用のUdpClientハンドル
        /// </summary>
        UdpClient _udp;

        #region コンストラクタ／デストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SnmpManager()
        {
            // Each blocking receive copies this value onto its socket just before waiting, so a
            // change between calls takes effect on the next request.
            ReceiveTimeout          = 2000;
            // With false, replies from LoadAsync and AsyncLoad are appended to _asyncList. With
            // true they are passed to ReceiveAsyncEvent instead and not stored.
            AsyncCallback           = false;
            // An empty string fails IPAddress.TryParse, so by default no socket is bound to a
            // local address and the operating system picks the outgoing interface.
            SpecifyNicIpAddress     = string.Empty;

            // The single SnmpBase that every encoder and decoder call in this class reads from and
            // writes into.
            _snmp                  = new SnmpBase();
            // Holds broadcast and asynchronous results. The same object is the lock taken by
            // ReceiveCallback and by AsyncSnmpManager around the pending count.
            _asyncList             = new List<AsyncOidData>();
            _async2SendCount        = 0;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~SnmpManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// 解放処理
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already closed the client, so the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 破棄リソース
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // _udp holds the client of the latest AsyncLoad request; the other exchanges close
            // their own clients. The finalizer path releases nothing.
            if (disposing)
            {
                _udp?.Close();
            }
        }

        #endregion

        #region 初期化
        /// <summary>
        /// SNMP用初期化
        /// </summary>
        private void SnmpInit()
        {
            // Delegates to SnmpBase.SnmpInit. The non-v3 load paths, the broadcast loads and
            // LoadAsync call it before encoding, while the v3 paths call SnmpV3Init instead.
            _snmp.SnmpInit();
        }
        #endregion

        #region コミュニティ設定
        /// <summary>
        /// SNMP要求時のコミュニティを設定(Write/Trap)
        /// </summary>
        /// <param name="com">設定するコミュニティ名</param>
        public void SetWriteCommunity(string com)
        {
            // Only stored; it is read by the encoder on the next request.
            _snmp.WriteCommunity = com;
        }
 
        /// <summary>
        /// SNMP要求時のコミュニティを設定(Read/Get)
        /// </summary>
        /// <param name="com">設定するコミュニティ名</param>
        public void SetReadCommunity(string com)
        {
            // Only stored; it is read by the encoder on the next request.
            _snmp.ReadCommunity = com;
        }
        #endregion

        #region VariableBindings設定

        /// <summary>
        /// SNMPオブジェクトのバインディングを行う(構造体から)
        /// </summary>
        /// <param name="data">バインディングOIDデータ</param>
        public bool SetVariableBindings(OidData data)
        {
            // Returns SnmpBase's result unchanged. Each later Load sends the bindings SnmpBase
            // holds at that moment.
            return _snmp.SetVariableBindings(data);
        }

        /// <summary>
        /// SNMPオブジェクトのバインディングを行う(VBから)
        /// </summary>
        /// <param name="data">バインディングデータ</param>
        public void SetVariableBindingsDirect(VariableBindings data)
        {
            // Hands the prepared binding to SnmpBase as is, with no conversion from OidData.
            _snmp.SetVariableBindingsDirect(data);
        }

        /// <summary>
        /// SNMPオブジェクトのバインディングを行う(オブジェクト速習要求用)
        /// </summary>
        /// <param name="oid">検索するオブジェクト識別子</param>
        public bool SetWant2GetVariableBindings(string oid)
        {
            // Returns SnmpBase's result for the OID string exactly as given.
            return _snmp.SetWant2GetVariableBindings(oid);
        }
        #endregion

        #region SNMPバージョン設定
        /// <summary>
        /// SNMPのバージョンを設定する
        /// </summary>
        /// <param name="ver"></param>
        public void SetVer(int ver)
        {
            // Load, Load() and AsyncLoad compare this with SnmpConstants.Version.V3 to choose the
            // v3 path (SnmpV3Init, engine discovery, key hashing, OidEncodeV3) or the plain one.
            // The broadcast loads and LoadAsync always encode with OidEncode whatever this holds.
            _snmp.Ver = ver;
        }
        #endregion

        #region ErrorStatus取得
        /// <summary>
        /// 応答で返ってきたエラースティタスの確認
        /// </summary>
        /// <returns>応答のエラーステータス</returns>
        public int GetErrorStatus()
        {
            // Error status decoded from the latest reply. Getmain and Setmain also return it when
            // it is non-zero, so after Load the caller may get it from either place.
            return _snmp.ErrSts;
        }

        /// <summary>
        /// PDUで受け取ったPDUTYPE内の動作の取得
        /// </summary>
        /// <returns></returns>
        public int GetRcvOperation()
        {
            // Operation decoded from the latest reply's PDU, as opposed to the Operation that was
            // sent.
            return _snmp.RcvOperation;
        }
        #endregion

        #region m_maxRepetitions設定
        /// <summary>
        /// SNMPプロトコルのmaxRepetitionsを設定
        /// </summary>
        /// <param name="i">設定値</param>
        public void SetMaxRepetition(int i)
        {
            // Stored in SnmpBase and read by the encoder on the next request.
            _snmp.MaxRepetitions = i;
        }
        #endregion

        #region nonRepeaters設定
        /// <summary>
        /// SNMPプロトコルのnonRepeatersを設定(GetBulkRequest専用)
        /// </summary>
        /// <param name="i">設定値</param>
        public void SetNonRepeaters(int i)
        {
            // Stored in SnmpBase and read by the encoder; it applies to GetBulk requests.
            _snmp.NonRepeaters = i;
        }
        #endregion

        #region V3各種情報の設定
        /// <summary>
        /// v3認証プロトコルの設定
        /// </summary>
        /// <param name="v3AuthProto">v3認証プロトコル(None/MD5/SHA)</param>
        public void SetV3AuthProto(int v3AuthProto)
        {
            // Read from SnmpBase by V3Util.GenerateKeyedHash and the v3 encoder on the next
            // request.
            _snmp.V3AuthProto = v3AuthProto;
        }

        /// <summary>
        /// v3認証キー用のパスワードの設定
        /// </summary>
        /// <param name="password"></param>
        public void SetV3AuthPassword(string password)
        {
            // A non-empty password makes every v3 load path call V3Util.GenerateKeyedHash before
            // sending; with an empty one that step is skipped.
            _snmp.V3AuthPassword = password;
        }

        /// <summary>
        /// v3暗号キー用のパスワードの設定
        /// </summary>
        /// <param name="password"></param>
        public void SetV3PrivacyPassword(string password)
        {
            // Stored for the v3 key derivation done before each v3 request.
            _snmp.V3PrivacyPassword = password;
        }

        /// <summary>
        /// v3認証キーの設定
        /// </summary>
        /// <param name="authenticationBinaryKey"></param>
        public void SetV3AuthKey(byte[] authenticationBinaryKey)
        {
            // The key may not be longer than V3AuthKey, or BlockCopy throws ArgumentException.
            // A shorter key leaves the trailing bytes as they were.
            Buffer.BlockCopy(authenticationBinaryKey, 0, _snmp.V3AuthKey, 0, authenticationBinaryKey.Length);
        }

        /// <summary>
        /// v3暗号キーの設定
        /// </summary>
        /// <param name="privacyBinaryKey"></param> 
        public void SetV3PrivacyKey(byte[] privacyBinaryKey)
        {
            // The key may not be longer than V3PrivacyKey, or BlockCopy throws
            // ArgumentException. A shorter key leaves the trailing bytes as they were.
            Buffer.BlockCopy(privacyBinaryKey, 0, _snmp.V3PrivacyKey, 0, privacyBinaryKey.Length);
        }

        /// <summary>
        /// v3username設定
        /// </summary>
        /// <param name="name"></param>
        public void SetV3UserName(string name)
        {
            // Stored in SnmpBase and written by the v3 encoder into each request.
            _snmp.V3UserName = name;
        }

        /// <summary>
        /// v3ContextName設定
        /// </summary>
        /// <param name="name"></param>
        public void SetV3ContextName(string name)
        {
            // Stored in SnmpBase and written by the v3 encoder into each request.
            _snmp.V3ContextName = name;
        }

        /// <summary>
        /// v3暗号化プロトコル設定
        /// </summary>
        /// <param name="v3PrivacyProto">v3暗号化プロトコル(None/DES/AES)</param>
        public void SetV3PrivacyProto(int v3PrivacyProto)
        {
            // Stored in SnmpBase and read by the v3 encoder on the next request.
            _snmp.V3PrivacyProto = v3PrivacyProto;
        }

        /// <summary>
        /// v3マジカルナンバー設定
        /// </summary>
        /// <param name="v3GlobalDataMsgFlag">v3マジカル値データ</param>
        public void SetV3GlobalDataMsgFlag(byte v3GlobalDataMsgFlag)
        {
            // The flag byte is stored as given, with no check against the auth and privacy
            // protocols set.
            _snmp.V3GlobalDataMsgFlag = v3GlobalDataMsgFlag;
        }

        /// <summary>
        /// 応答から受けたデバイス設置情報を、v3認証のタイミング情報やIDに反映させます。
        /// </summary>
        public void SetV3AuthData()
        {
            // Copies the engine ids, boots and time decoded from the last v3 reply into the values
            // the next request is encoded with. This is the same copy V3Negotiate makes after
            // discovery. Each copy writes as many bytes as the received array holds, so the target
            // arrays must be at least that long.
            Buffer.BlockCopy(_snmp.RcvV3AuthEngineId, 0, _snmp.V3AuthEngineId, 0, _snmp.RcvV3AuthEngineId.Length);
            Buffer.BlockCopy(_snmp.RcvV3ContextEngineId, 0, _snmp.V3ContextEngineId, 0, _snmp.RcvV3ContextEngineId.Length);
            _snmp.V3AuthEngineBoots = _snmp.RcvV3AuthEngineBoots;
            _snmp.V3AuthEngineTime = _snmp.RcvV3AuthEngineTime;
        }

        /// <summary>
        /// デバイスから受けた設置機器のEngine-ID(AuthEngineBoots)を返します。
        /// </summary>
        /// <returns></returns>
        public int GetRcvV3AuthEngineBoots()
        {
            // Value decoded from the latest v3 reply. SetV3AuthData or V3Negotiate copies it into
            // the value sent.
            return _snmp.RcvV3AuthEngineBoots;
        }

        /// <summary>
        /// デバイスから受けた設置機器のEngine-ID(AuthEngineTime)を返します。
        /// </summary>
        /// <returns></returns>
        public int GetRcvV3AuthEngineTime()
        {
            // Value decoded from the latest v3 reply, kept apart from the one sent until
            // SetV3AuthData or V3Negotiate copies it.
            return _snmp.RcvV3AuthEngineTime;
        }

        /// <summary>
        /// v3の接続先のEngine-ID(AuthEngineBoots)を設定します。
        /// </summary>
        /// <param name="v3AuthEngineBoots"></param>
        public void SetV3AuthEngineBoots(int v3AuthEngineBoots)
        {
            // Overrides the boots value sent with the next v3 request until the next discovery or
            // SetV3AuthData copy.
            _snmp.V3AuthEngineBoots = v3AuthEngineBoots;
        }

        /// <summary>
        /// v3の接続先のEngine-ID(AuthEngineTime)を設定します。
        /// </summary>
        /// <param name="v3AuthEngineTime"></param>
        public void SetV3AuthEngineTime(int v3AuthEngineTime)
        {
            // Overrides the time value sent with the next v3 request until the next discovery or
            // SetV3AuthData copy.
            _snmp.V3AuthEngineTime = v3AuthEngineTime;
        }

        /// <summary>
        /// v3接続先の機器状態を受けた機器のAuthEngineIdを取得します。
        /// </summary>
        /// <param name="v3AuthEngineId"></param>
        public void GetRcvV3AuthEngineId(byte[] v3AuthEngineId)
        {
            // The caller's array receives the bytes and must be at least as long as
            // RcvV3AuthEngineId, or BlockCopy throws ArgumentException.
            Buffer.BlockCopy(_snmp.RcvV3AuthEngineId, 0, v3AuthEngineId, 0, _snmp.RcvV3AuthEngineId.Length);
        }

        /// <summary>
        /// v3接続先の機器状態を受けた機器のAuthEngineIdを設定します。
        /// </summary>
        /// <param name="v3AuthEngineId"></param>
        public void SetV3AuthEngineId(byte[] v3AuthEngineId)
        {
            // Only the first v3AuthEngineId.Length bytes change. When the result no longer equals
            // V3AuthInitEngineId, the v3 load paths skip V3Negotiate and send with this id
            // directly.
            Buffer.BlockCopy(v3AuthEngineId, 0, _snmp.V3AuthEngineId, 0, v3AuthEngineId.Length);
        }

        /// <summary>
        /// v3接続先の機器状態を受けた機器のContextEngineIdを取得します。
        /// </summary>
        /// <param name="v3ContextEngineId"></param>
        public void GetRcvV3ContextEngineId(byte[] v3ContextEngineId)
        {
            // The caller's array must be at least as long as RcvV3ContextEngineId, or BlockCopy
            // throws ArgumentException.
            Buffer.BlockCopy(_snmp.RcvV3ContextEngineId, 0, v3ContextEngineId, 0, _snmp.RcvV3ContextEngineId.Length);
        }

        /// <summary>
        /// v3接続先の機器状態を受けた機器のContextEngineIdを設定します。
        /// </summary>
        /// <param name="v3ContextEngineId"></param>
        public void SetV3ContextEngineId(byte[] v3ContextEngineId)
        {
            // Only the first v3ContextEngineId.Length bytes change; any later bytes of the stored
            // id keep their earlier values.
            Buffer.BlockCopy(v3ContextEngineId, 0, _snmp.V3ContextEngineId, 0, v3ContextEngineId.Length);
        }
        #endregion

        #region VariableBindingsClear
        /// <summary>
        /// 要求登録したバインディング情報をクリアします。
        /// </summary>
        public void VariableBindingsClear()
        {
            // Empties the bindings in SnmpBase. A load called after this returns
            // SNMP_ERR_PARAMETER until new bindings are added.
            _snmp.VariableBindingsClear();
        }
        #endregion

        #region EngineIdClear
        /// <summary>
        /// 応答から受けた機器状態を持つEngineIDをクリアします(v3専用)
        /// </summary>
        public void EngineIdClear()
        {
            // Delegates to SnmpBase. The v3 load paths run V3Negotiate only while V3AuthEngineId
            // equals V3AuthInitEngineId.
            _snmp.EngineIdClear();
        }
       #endregion
      
        #region SNMPプロトコル処理要求(同期・送受信／非同期実行)
        /// <summary>
        /// SNMPプロトコルの要求処理(同期)
        /// </summary>
        /// <param name="ope">送信するメッセージの種類を指定。メッセージの詳細はStructNetSnmp.csの合成型を参照。</param>
        /// <returns>処理結果</returns>
        public int Load(int ope)
        {
            // The operation is stored before the binding check, so it stays in SnmpBase even when
            // SNMP_ERR_PARAMETER is returned.
            _snmp.Operation = ope;
            // With no bindings nothing is encoded or sent.
            if (_snmp.GetVariableBindingsCount() == 0)
                return Define.SNMP_ERR_PARAMETER;
            if (_snmp.Ver != SnmpConstants.Version.V3)
                SnmpInit();
            else
            {
                SnmpV3Init();
                // SequenceEqual compares contents. An engine id still equal to the initial one
                // means no engine has been learned yet, so a discovery exchange runs first and
                // fills V3AuthEngineId, boots and time from its reply.
                if (_snmp.V3AuthEngineId.SequenceEqual(_snmp.V3AuthInitEngineId))
                {
                    // Connection, encode and decode errors from discovery are returned as they
                    // are, and the actual request is not sent.
                    var err = V3Negotiate();
                    if (err != SnmpErrors.NoError)
                        return err;
                }
                // A failure here is returned as SNMP_ERR_PASSWORD, not as the hash function's own
                // code.
                if (_snmp.V3AuthPassword != string.Empty)
                {
                    if (V3Util.GenerateKeyedHash(_snmp) != SnmpErrors.NoError)
                        return Define.SNMP_ERR_PASSWORD;
                }
            }
            // Get, GetNext and GetBulk share Getmain. Any other operation value, not only Set,
            // goes to Setmain and its syntax check.
            switch (_snmp.Operation)
            {
                case SnmpConstants.Operation.Get:
                    return Getmain();                                               // 特定オブジェクトの読み出し用処理(GetRequest)
                case SnmpConstants.Operation.GetNext:
                    return Getmain();                                               // OID階層順序で指定したオブジェクトの次オブジェクトの読み出しための処理(GetNextRequest)
                case SnmpConstants.Operation.GetBulk:
                    return Getmain();                                               // 指定したOIDから連続(合計GET要求数分)したオブジェクトのまとめて読み出しの処理(GetBulkRequest)
                default:
                    return Setmain();                                               // 特定オブジェクトへの書き込みのための処理(SetRequest)
         }
        }

        /// <summary>
        /// SNMPプロトコルの要求処理(設定済みの要求種別で送受信)
        /// </summary>　
        /// <returns>処理結果</returns>
        public int Load()
        {
            // Same flow as Load(int), but it sends whatever Operation SnmpBase already holds from
            // an earlier call.
            if (_snmp.GetVariableBindingsCount() == 0)
                return Define.SNMP_ERR_PARAMETER;

            if (_snmp.Ver != SnmpConstants.Version.V3)
                SnmpInit();
            else
            {
                SnmpV3Init();
                if (_snmp.V3AuthEngineId.SequenceEqual(_snmp.V3AuthInitEngineId))
                {
                    var err = V3Negotiate();
                    if (err != SnmpErrors.NoError)
                        return err;
                }
                if (_snmp.V3AuthPassword != string.Empty)
                {
                    if (V3Util.GenerateKeyedHash(_snmp) != SnmpErrors.NoError)
                        return Define.SNMP_ERR_PASSWORD;
                }
            }

            switch (_snmp.Operation)
            {
                case SnmpConstants.Operation.Get:
                    return Getmain();                                               // 特定オブジェクトの読み出し用処理(GetRequest)
                case SnmpConstants.Operation.GetNext:
                    return Getmain();                                               // OID階層順序で指定したオブジェクトの次オブジェクトの読み出しための処理(GetNextRequest)
                case SnmpConstants.Operation.GetBulk:
                    return Getmain();                                               // 指定したOIDから連続(合計GET要求数分)したオブジェクトのまとめて読み出しの処理(GetBulkRequest)
                default:
                    return Setmain();                                               // 特定オブジェクトへの書き込みのための処理(SetRequest)
            }
        }
        #endregion

        #region OIDデータの読み出し
        /// <summary>
        /// バインディングされたOIDデータを取得する
        /// </summary>
        /// <param name="i">取得するOIDデータのインデックス</param>
        /// <param name="data">OIDデータ（取得用）</param>
        /// <returns>処理結果</returns>
        public int GetValue(int i, ref OidData data)
        {
            // The result code and the filling of data come from SnmpBase.GetValue unchanged.
            return _snmp.GetValue(i, ref data);
        }

        /// <summary>
        /// バインディングされたOIDデータを取得する
        /// （非同期専用）構造体を使って受けるとタイミング次第でエラーするため、クラスを返すGetValueを追加します。
        /// </summary>
        /// <parameter name="i">バインディング番号</parameter>
        /// <returns>オブジェクト</returns>
        public OidData GetValue(int i)
        {
            var data = new OidData();
            // A new OidData is built per call, so the caller never shares it with later decodes.
            // The result is null when SnmpBase reports any error for the index.
            return _snmp.GetValue(i, ref data) != SnmpErrors.NoError ? null : data;
        }
        #endregion

        #region SNMPプロトコル処理(同期・送受信)
        /// <summary>
        /// 読み出し処理
        /// </summary>
        /// <returns></returns>
        private int Getmain()
        {            
            // The id is raised before encoding so each exchange carries a new request id.
            _snmp.IncrementRequestId();
            //送受処理
            int reVal = Manager();                    
            // Transport and codec errors are returned first; the agent's error status is looked at
            // only after a successful decode.
            if (reVal != SnmpErrors.NoError)
                return reVal;

            //SNMP取得成功
            if (_snmp.ErrSts == 0)
                return 0;                           // 送受処理は成功していますが、リクエストした値が取得できなかったなどエラーが返ってきているかの判別にはGetErrStatusを使用してください。

            // 読み出し失敗
            return _snmp.ErrSts;
        }

        /// <summary>
        /// 書き込み処理
        /// </summary>
        /// <returns></returns>
        private int Setmain()
        {
             // Raised before encoding, as in Getmain.
             _snmp.IncrementRequestId();

            //送受処理
            int reVal = Manager();
            // Encode, connection and decode failures stop here before any reply data is read.
            if (reVal != SnmpErrors.NoError)
                return reVal;

            // A non-zero agent status is returned before the bindings are compared.
            if (_snmp.ErrSts != 0)
                return _snmp.ErrSts;

            //応答チェック
            for (int i = 0; i < _snmp.GetVariableBindingsCount(); i++)
            {
                // Reads the binding after decode, where RcvSyntax holds the syntax the agent
                // replied with.
                VariableBindings wkbind = _snmp.GetVariableBindings(i);
                // A set counts as successful only if every binding came back with the same syntax
                // it was sent with. The first mismatch returns SnmpErrors.TypeMismatchError.
                if (wkbind.Syntax != wkbind.RcvSyntax)
                    return SnmpErrors.TypeMismatchError;
            }
            // Reached only when the status is zero and every binding's syntax matched, or when the
            // list is empty.
            return SnmpErrors.NoError;
        }

        /// <summary>
        /// 送受処理のメソット
        /// </summary>
        /// <returns></returns>
        private int Manager()
        {
            // A new stream per exchange holds the BER-encoded request; ToArray later copies its
            // contents out for sending.
            MemoryStream send = new MemoryStream();
            // Read once, so the send uses one port value for the whole exchange.
            int snmpPort = SnmpPort;

            //要求データに変換
            if (_snmp.Ver == SnmpConstants.Version.V3)
            {
                // For v3 the keys were already derived by the caller before this encode.
                if (OidEncodeV3.BerEncodeV3(_snmp, send) != SnmpErrors.NoError)
                    return SnmpErrors.EncodeError;
            }
            else
            {
                var enc = new OidEncode();
                // v1 and v2 requests use the plain encoder with a fresh instance per request.
                if (enc.BerEncode(_snmp, send) != SnmpErrors.NoError)
                    return SnmpErrors.EncodeError;
            }

            //要求送信
            // The socket family follows IpAddress. An IPv6 literal gets an IPv6 socket, while an
            // IPv4 literal or a host name gets the default IPv4 UdpClient. It is closed when the
            // method returns.
            using var udpc = IPAddress.TryParse(IpAddress, out var address) &&
                address.AddressFamily == AddressFamily.InterNetworkV6
                ? new UdpClient(AddressFamily.InterNetworkV6)
                : new UdpClient();

            // Binding to port 0 lets the operating system choose the local port on the given
            // address. If the bind throws, the send goes out from an address the operating system
            // picks.
            if (IPAddress.TryParse(SpecifyNicIpAddress, out var specifyIpAddress))
            {
                try
                {
                    udpc.Client.Bind(new IPEndPoint(IPAddress.Parse(SpecifyNicIpAddress), 0));
                }
                catch
                {
                }
            }
            try
            {
                // This overload resolves IpAddress as a host name or literal. Any failure to send,
                // including a name that does not resolve, becomes ConnectionError.
                udpc.Send(send.ToArray(), send.ToArray().Length, IpAddress, snmpPort);
            }
            catch
            {
                return SnmpErrors.ConnectionError;
            }

            //応答受信
            byte[] buf;
            // Filled by Receive with the sender's endpoint; nothing later reads it.
            IPEndPoint ep = null;
            // ReceiveTimeout is in milliseconds, so the default of 2000 waits 2 seconds. A timeout
            // throws SocketException and is reported as SnmpErrors.ConnectionError.
            udpc.Client.ReceiveTimeout = ReceiveTimeout;
            try
            {
                // Blocks for the first datagram that reaches this socket's local port.
                buf = udpc.Receive(ref ep);
            }
            catch
            {
                return SnmpErrors.ConnectionError;
            }

            //応答を解析
            if (buf.Length != 0)
            {
                // Decodes into _snmp, where Getmain and Setmain then read ErrSts and the bindings'
                // received syntax.
                if (OidDecode.BerDecode(_snmp, null, buf) != SnmpErrors.NoError)
                    return SnmpErrors.DecodeError;
            }
            else
            {
                // A zero-length datagram counts as a connection failure, not a decode error.
                return SnmpErrors.ConnectionError;
            }
            return SnmpErrors.NoError;
        }
        #endregion

        #region SNMPプロトコル処理(broadcast)
        /// <summary>
        /// SNMPプロトコル処理(broadcast)への登録件数を取得
        /// </summary> 
        /// <returns></returns>
        public int GetBroadCastSize()
        {
            // Counts replies collected by the latest broadcast or asynchronous load. Each
            // broadcast load clears the list before sending.
            return _asyncList.Count;
        }

        /// <summary>
        /// SNMP要求送信関数(broadcast)
        /// </summary>
        /// <param name="address">送信先IPアドレス</param>
        /// /// <param name="waitTime">応答待ち時間</param>
        /// <returns>処理結果</returns>
        private int ip_broadcast(string address, int waitTime)
        {
            // The request is encoded once and the same bytes go to every device that answers the
            // broadcast.
            MemoryStream send = new MemoryStream();
            int snmpPort = SnmpPort;

            //要求データに変換
            var enc = new OidEncode();
            // The broadcast paths always use the non-v3 encoder, whatever Ver is set to.
            var reVal = enc.BerEncode(_snmp, send);
            if (reVal != SnmpErrors.NoError)
                return SnmpErrors.EncodeError;

            // パラメータが指定された場合は指定したNICのポートから送信する。
            // The socket family follows IpAddress, not the address argument being broadcast to.
            using var udpClientBroadcast = IPAddress.TryParse(IpAddress, out var deviceIp) &&
                deviceIp.AddressFamily == AddressFamily.InterNetworkV6
                ? new UdpClient(AddressFamily.InterNetworkV6)
                : new UdpClient();

            if (IPAddress.TryParse(SpecifyNicIpAddress, out var specifyIpAddress))
            {
                try
                {
                    udpClientBroadcast.Client.Bind(new IPEndPoint(IPAddress.Parse(SpecifyNicIpAddress), 0));
                }
                catch
                {
                }
            }
            // Sending to a broadcast address needs this socket option; without it that send throws
            // and is reported as ConnectionError.
            udpClientBroadcast.EnableBroadcast = true;
            try
            {
                // IPAddress.Parse throws FormatException for anything but an IP literal. That
                // happens inside this try, so it is reported as SnmpErrors.ConnectionError.
                udpClientBroadcast.Send(send.ToArray(), send.ToArray().Length, new IPEndPoint(IPAddress.Parse(address), snmpPort));
            }
            catch
            {
                return SnmpErrors.ConnectionError;
            }

            // 時間取得(応答受信用)
            var time = Environment.TickCount;                    // 関数の呼び出し時刻

            // 応答受信
            while (true)
            {
                // A new endpoint for each receive, so each reply records its own sender.
                IPEndPoint? ep = null;
                udpClientBroadcast.Client.ReceiveTimeout = ReceiveTimeout;       // IF毎にタイムアウト値を決定

                byte[] buf;
                try
                {
                    // Each call waits at most ReceiveTimeout milliseconds; a timeout lands in the
                    // catch below.
                    buf = udpClientBroadcast.Receive(ref ep);
                }
                catch
                {
                    // A receive timeout only ends the loop once waitTime has passed, so the loop
                    // can overrun by up to ReceiveTimeout. For example, with ReceiveTimeout 2000 and
                    // waitTime 5000, timeouts come near 2, 4 and 6 seconds, and the loop exits
                    // after about 6 s.
                    if (Environment.TickCount - time >= waitTime)    // 待ち時間経過の場合while文脱出
                        break;
                    continue;
                }

                // A zero-length datagram skips decoding and goes straight to the elapsed-time
                // check at the bottom of the loop.
                if (buf.Length != 0)
                {
                    // A reply that fails to decode is dropped. Subtracting two TickCount values
                    // stays correct across its wraparound, so the elapsed check holds as long as
                    // waitTime is under about 24 days.
                    if (OidDecode.BerDecode(_snmp, null, buf) != 0)
                    {
                        if (Environment.TickCount - time < waitTime)
                            continue;
                        break;
                    }

                    // Replies with a non-zero error status are also left out of the list.
                    if (_snmp.ErrSts != 0)
                    {
                        if (Environment.TickCount - time < waitTime)
                            continue;
                        break;
                    }

                    // Every decoded reply is added, so a device that answers twice appears twice.
                    // The address comes from the datagram's sender.
                    var data = new AsyncOidData
                    {
                        Address = ep.Address.ToString()
                    };
                    // Each binding is copied out of _snmp now, because decoding the next reply
                    // writes into the same object.
                    for (var i = 0; i < _snmp.GetVariableBindingsCount(); i++)
                    {
                        var oidData = new OidData();
                        // Every binding is added whatever GetValue returns.
                        _snmp.GetValue(i, ref oidData);
                        data.Add(oidData);
                    }
                    // This is always 0 here, because replies with a non-zero status were skipped
                    // above.
                    data.ErrSts = _snmp.ErrSts;
                    _asyncList.Add(data);
                    if (Environment.TickCount - time < waitTime)
                        continue;

                    break;
                }
                // Reached only for a zero-length datagram, since every branch of the block above
                // either continues or breaks.
                if (Environment.TickCount - time >= waitTime)    // 待ち時間経過の場合while文脱出
                    break;
            }
            // Returns NoError even when no device answered; GetBroadCastSize tells how many
            // replies were kept.
            return SnmpErrors.NoError;
        }

        /// <summary>
        /// SNMP要求送信関数(broadcast)
        /// </summary>
        /// <param name="address">送信先IPアドレス</param>
        /// <returns></returns>
        private int  ip_broadcast(string address)
        {
            MemoryStream send = new MemoryStream();
            int snmpPort = SnmpPort;
                        
             //要求データに変換
            var enc = new OidEncode();
            // Same encoding as the timed overload, with the non-v3 encoder.
            var reVal = enc.BerEncode(_snmp, send);
            if (reVal != SnmpErrors.NoError)
                return SnmpErrors.EncodeError;

            // パラメータが指定された場合は指定したNICのポートから送信する。
            using var udpClientBroadcast = IPAddress.TryParse(IpAddress, out var deviceIp) &&
                deviceIp.AddressFamily == AddressFamily.InterNetworkV6
                ? new UdpClient(AddressFamily.InterNetworkV6)
                : new UdpClient();
            // A bind failure is caught and the broadcast then goes out from an interface the
            // operating system picks.
            if (IPAddress.TryParse(SpecifyNicIpAddress, out var specifyIpAddress))
            {
                try
                {
                    udpClientBroadcast.Client.Bind(new IPEndPoint(IPAddress.Parse(SpecifyNicIpAddress), 0));
                }
                catch
                {
                }
            }
            // Required before sending to a broadcast address, as in the timed overload.
            udpClientBroadcast.EnableBroadcast = true;
            try
            {
                // A non-literal address throws FormatException inside this try and is returned as
                // ConnectionError.
                udpClientBroadcast.Send(send.ToArray(), send.ToArray().Length, new IPEndPoint(IPAddress.Parse(address), snmpPort));
            }
            catch 
            {
                return SnmpErrors.ConnectionError;
            }

            // 応答受信
            while (true)
            {
                // A new endpoint per receive, so each reply is tagged with its own sender.
                IPEndPoint? ep = null;
                udpClientBroadcast.Client.ReceiveTimeout = ReceiveTimeout;       // IF毎にタイムアウト値を決定

                byte[] buf;
                try
                {
                    // Any exception ends collection here, including a socket error that is not a
                    // timeout.
                    buf = udpClientBroadcast.Receive(ref ep);
                }
                catch 
                {
                    // Without waitTime, the loop ends at the first receive that fails, which is
                    // after ReceiveTimeout ms of silence. Each reply restarts that window: with 2000
                    // ms and replies at 0.5 s and 1.8 s, the loop ends at about 3.8 s.
                    break;
                }

                // A zero-length datagram is ignored and the loop goes back to receiving.
                if (buf.Length != 0) 
                {
                    // Only replies that decode and carry status 0 are kept; the rest are dropped
                    // and the loop continues.
                    if (OidDecode.BerDecode(_snmp, null, buf) == 0)
                    {
                        if (_snmp.ErrSts == 0)
                        {
                            var data = new AsyncOidData
                            {
                                Address = ep.Address.ToString()
                            };
                            // Unlike the timed overload, only bindings that GetValue returns
                            // without error are added.
                            for (var i = 0; i < _snmp.GetVariableBindingsCount(); i++)
                            {
                                var oidData = new OidData();
                                if (_snmp.GetValue(i, ref oidData) == SnmpErrors.NoError)
                                {
                                    data.Add(oidData);
                                }
                            }
                            // This is always 0 here, because the enclosing branch requires a zero
                            // status.
                            data.ErrSts = _snmp.ErrSts;
                            _asyncList.Add(data);
                        }
                    }
                }
            }

            // NoError also covers the case where nothing arrived before the first timeout.
            return SnmpErrors.NoError;
        }

        /// <summary>
        /// SNMPプロトコルの要求処理(broadcast)
        /// </summary>
        /// <param name="address">送信先IPアドレス</param>
        /// <param name="waitTime">応答待ち時間</param>
        /// <returns>処理結果</returns>
        public int BroadCastLoad(string address, int waitTime)
        {
            // 初期化
            SnmpInit();
            // Results of the previous broadcast are discarded here, so read them before calling
            // again. waitTime is given in seconds and passed on in milliseconds; for example, 5
            // becomes 5000.
            _asyncList.Clear();                   // サーバー情報リストのクリア

            // 送信するバインディングが登録されていない場合、送受処理を行わせない
            if (_snmp.GetVariableBindingsCount() == 0)
                return Define.SNMP_ERR_PARAMETER;

            // SNMP送受処理
            return ip_broadcast(address, waitTime * 1000);
        }

        /// <summary>
        /// SNMPプロトコルの要求処理(broadcast・書き込み)
        /// </summary>
        /// <param name="address">送信先IPアドレス</param>
        /// <param name="waitTime">応答待ち時間</param>
        /// <returns>処理結果</returns>
        public int BroadCastLoadSet(string address, int waitTime)
        {
            // 書き込みの場合だけOperationを書き込みにして、Broadcast関数へジャンプ
            _snmp.Operation = SnmpConstants.Operation.Set;
            // Writes Set into _snmp before BroadCastLoad initialises, checks bindings and encodes.
            return BroadCastLoad(address, waitTime);
        }

        /// <summary>
        /// SNMPプロトコルの要求処理(broadcast)
        /// </summary>
        /// <param name="address">送信先IPアドレス</param>
        /// <returns>処理結果</returns>
        public int BroadCastLoad(string address)
        {
            // 初期化
            SnmpInit();
            // Clears earlier results before the binding check, so even a call rejected for having
            // no bindings empties the list.
            _asyncList.Clear();                   // サーバー情報リストのクリア

            // 送信するバインディングが登録されていない場合、送受処理を行わせない
            if (_snmp.GetVariableBindingsCount() == 0)
                return Define.SNMP_ERR_PARAMETER;

            // SNMP送受処理
            return ip_broadcast(address);
        }

        /// <summary>
        /// SNMPプロトコルの要求処理(broadcast・書き込み)
        /// </summary>
        /// <param name="address">送信先IPアドレス</param>
        /// <returns>処理結果</returns>
        public int BroadCastLoadSet(string address)
        {
            // 書き込みの場合だけOperationを書き込みにして、Broadcast関数へジャンプ
            _snmp.Operation = SnmpConstants.Operation.Set;
            // Writes Set into _snmp and then takes the same path as a read broadcast.
            return BroadCastLoad(address);
        }

        /// <summary>
        /// Sends the broadcast once from each local IPv4 address the host name resolves to. Replies
        /// from every interface collect in one list, which is cleared only once before the loop.
        /// SpecifyNicIpAddress is left set to the last address used, so later requests on this
        /// object bind to it too.
        /// </summary>
        public int BroadCastAllIfLoad(string address)
        {
            // 送信するバインディングが登録されていない場合、送受処理を行わせない
            if (_snmp.GetVariableBindingsCount() == 0)
                return Define.SNMP_ERR_PARAMETER;

            //初期処理
            SnmpInit();
            // Cleared once for all interfaces, so their replies accumulate in the same list.
            _asyncList.Clear();		// SnmpData配列のクリア

            string hostName;
            // Local addresses come from resolving this machine's own host name, not from listing
            // its network adapters.
            hostName = Dns.GetHostName();       // ホストのPC名の取得
            IPAddress[] addresses = Dns.GetHostAddresses(hostName);

            foreach (IPAddress hostAddress in addresses)
            {
                // Only IPv4 addresses are used; IPv6 addresses of the host are skipped.
                if (hostAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    // Changes the public property, so the bind in ip_broadcast uses this
                    // interface.
                    SpecifyNicIpAddress = hostAddress.ToString();

                    // The result code of each send is ignored; the method returns NoError whatever
                    // the sends did.
                    ip_broadcast(address);
                }
            }

            // Success means the loop finished, not that any interface sent or received.
            return SnmpErrors.NoError;
        }

        /// <summary>
        /// Sets the operation to Set, then broadcasts from every local IPv4 address as
        /// BroadCastAllIfLoad does.
        /// </summary>
        public int BroadCastAllIfLoadSet(string address)
        {
            // 書き込みの場合だけOperationを書き込みにして、Broadcast関数へジャンプ
            _snmp.Operation = SnmpConstants.Operation.Set;
            // The Set operation written above is what each interface's broadcast encodes.
            return BroadCastAllIfLoad(address);
        }

        /// <summary>
        /// SNMPプロトコルの要求処理(すべてのNICから)
        /// </summary>
        /// <param name="address">送信先IPアドレス</param>
        /// <param name="waitTime">応答待ち時間</param>
        /// <returns>処理結果</returns>
        public int BroadCastAllIfLoad(string address, int waitTime)
        {
            // 送信するバインディングが登録されていない場合、送受処理を行わせない
            if (_snmp.GetVariableBindingsCount() == 0)
                return Define.SNMP_ERR_PARAMETER;

            //初期処理
            SnmpInit();
            _asyncList.Clear();		// SnmpData配列のクリア

            string hostName;
            hostName = Dns.GetHostName();       // ホストのPC名の取得
            IPAddress[] addresses = Dns.GetHostAddresses(hostName);

            foreach (IPAddress hostAddress in addresses)
            {
                if (hostAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    SpecifyNicIpAddress = hostAddress.ToString();

                    // Interfaces are handled one after another, each waiting its full time. For
                    // example, three IPv4 addresses with waitTime 2 take at least about 6 seconds
                    // in total.
                    ip_broadcast(address, waitTime * 1000);
                }
            }
            return SnmpErrors.NoError;
        }

        /// <summary>
        /// Sets the operation to Set, then runs the timed broadcast from each local IPv4 address.
        /// </summary>
        public int BroadCastAllIfLoadSet(string address, int waitTime)
        {
            // 書き込みの場合だけOperationを書き込みにして、Broadcast関数へジャンプ
            _snmp.Operation = SnmpConstants.Operation.Set;
            // The Set operation written above is what each timed broadcast encodes.
            return BroadCastAllIfLoad(address, waitTime);
        }

        /// <summary>
        /// OIDデータ読み出し(broadcast)
        /// </summary>
        /// <param name="i">読み出し要求件数</param>
        /// <param name="data">読み出しデータ</param>
        /// <returns>処理結果</returns>
        public int GetBroadCastValue(int i, ref AsyncOidData data)
        {
            // An index at or past the count returns -1 and leaves data as it was.
            if (_asyncList.Count <= i)
                return -1;
            else
                data = _asyncList[i];
            return SnmpErrors.NoError;
        }

        /// <summary>
        /// OIDデータ読み出し(broadcast)
        /// </summary>
        /// <returns>読み出しデータ</returns>
        public List<AsyncOidData> GetBroadCastAllValue()
        {
            // Returns the list object itself, so the caller sees later clears and additions made
            // by this class.
            return _asyncList;
        }
        #endregion

        #region SNMPプロトコル処理(非同期)

        /// <summary>
        /// 非同期SNMP送受処理完了用イベントハンドラ
        /// </summary>
        public class ReceiveAsyncEventArgs : EventArgs
        {
            /// <summary>
            /// The reply object decoded for one request. The caller receives the same instance, not
            /// a copy.
            /// </summary>
            private readonly AsyncOidData _data;

            /// <summary>
            /// Wraps one decoded reply for ReceiveAsyncEvent subscribers.
            /// </summary>
            public ReceiveAsyncEventArgs(AsyncOidData data)
            {
                _data = data;
            }

            /// <summary>
            /// Read-only access to the reply passed to the constructor.
            /// </summary>
            public AsyncOidData Data => _data;
        }
        /// <summary>
        /// 非同期SNMP要求完了処理イベントハンドラのデリゲート定義
        /// </summary>
        public delegate void ReceiveAsyncEventHandler(object sender, ReceiveAsyncEventArgs e);
        /// <summary>
        /// Raised once per decoded reply from LoadAsync or AsyncLoad when AsyncCallback is true.
        /// </summary>
        public event ReceiveAsyncEventHandler ReceiveAsyncEvent;
        /// <summary>
        /// イベントハンドラの呼び出し
        /// </summary>
        /// <param name="data">非同期SNMP送受処理完了用イベントハンドラ</param>
        void ReceiveAsyncUpdateProgress(AsyncOidData data)
        {
            // For AsyncLoad this runs inside ReceiveCallback while the _asyncList lock is held, so
            // handlers run one at a time.
            ReceiveAsyncEvent.Invoke(this, new ReceiveAsyncEventArgs(data));
        }

        /// <summary>
        /// Signature used for the batch-complete signal raised when the pending count reaches zero.
        /// </summary>
        public delegate void ReceiveAsync2EventHandler(object sender, EventArgs e);
        /// <summary>
        /// Async2SendInit assigns this field directly, which replaces any handler added before with
        /// +=.
        /// </summary>
        public event ReceiveAsync2EventHandler ReceiveAsync2Event;
        void ReceiveAsync2UpdateProgress()
        {
            // Raised from ReceiveCallback when the last pending reply of a batch is handled.
            ReceiveAsync2Event.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// 非同期SNMP要求完了処理
        /// </summary>
        /// <returns></returns>
        public async Task LoadAsync(int ope)
        {
            // Stored before the binding check, as in Load(int).
            _snmp.Operation = ope;

            // Always the non-v3 initialisation, since this path encodes with OidEncode only.
            SnmpInit();

            // 送信するバインディングが登録されていない場合、送受処理を行わせない
            if (_snmp.GetVariableBindingsCount() == 0)
                return;

            // Raised before encoding so the request carries a new id.
            _snmp.IncrementRequestId();
            // Completes after at most one reply, or after the receive timeout, with no result code
            // returned.
            await SnmpManagerAsync();
        }
        #endregion

        #region SNMPプロトコル処理(非同期・送受信)
        /// <summary>
        /// 非同期送受のメソッド
        /// </summary>
        private async Task SnmpManagerAsync()
        {
            // The stream holds the BER-encoded request for this single exchange.
            MemoryStream send = new MemoryStream();
 
            //要求データに変換
            var enc = new OidEncode();
            var result = enc.BerEncode(_snmp, send);
            // An encode failure ends the task without any result or event.
            if (result != SnmpErrors.NoError)
                return;

            //指定したポートに送信する
            int snmpPort = SnmpPort;

            // The client is disposed when this method finishes, after the awaited receive has
            // returned.
            using var udp = IPAddress.TryParse(IpAddress, out var address) &&
                address.AddressFamily == AddressFamily.InterNetworkV6
                ? new UdpClient(AddressFamily.InterNetworkV6)
                : new UdpClient();
            if (IPAddress.TryParse(SpecifyNicIpAddress, out var specifyIpAddress))
            {
                try
                {
                    udp.Client.Bind(new IPEndPoint(IPAddress.Parse(SpecifyNicIpAddress), 0));
                }
                catch
                {
                }
            }

            //要求送信
            try
            {
                // Any send failure ends the task silently, with nothing added to the list.
                udp.Send(send.ToArray(), send.ToArray().Length, IpAddress, snmpPort);
            }
            catch 
            {
                return;
            }

            //応答受信
            IPEndPoint? remoteEP = null;
            // Applies to the blocking Receive that MyReceiveAsync runs on a pool thread.
            udp.Client.ReceiveTimeout = ReceiveTimeout;

            //応答解析
            try
            {
                // remoteEP is null here; the sender endpoint comes back inside the result.
                var received = await MyReceiveAsync(udp, remoteEP);
                var buf = received.Buffer;
                remoteEP = received.RemoteEndPoint;
                // A timed-out or failed receive yields default(UdpReceiveResult), whose Buffer is
                // null, so the task ends here.
                if (buf == null)
                    return;

                if (buf.Length != 0)
                {
                    var data = new AsyncOidData();
                    // Decodes into both _snmp and this reply object; a decode failure drops the
                    // reply.
                    if (OidDecode.BerDecode(_snmp, data, buf) != SnmpErrors.NoError)
                        return;

                    // The address comes from the datagram's sender, not from IpAddress.
                    data.Address = remoteEP.Address.ToString();
                    if (!AsyncCallback)    
                        _asyncList.Add(data);   // 注)このオペレーションは、AddIPと、RemoveIPでアクセス競合する危険性がある。
                    else
                        ReceiveAsyncUpdateProgress(data);
                }
            }
            catch 
            {
            }
        }
        

        /// <summary>
        /// Runs the blocking Receive on a pool task so the caller can await it. Any exception,
        /// including the receive timeout, becomes default(UdpReceiveResult) instead of a faulted
        /// task.
        /// </summary>
        Task<UdpReceiveResult> MyReceiveAsync(UdpClient udp, IPEndPoint ep)
        {
            return Task.Factory.StartNew<UdpReceiveResult>(
              () =>
              {
                  try
                  {
                      // ep is the lambda's own copy of the parameter; Receive fills it with the
                      // sender.
                      var buffer = udp.Receive(ref ep);
                      return new UdpReceiveResult(buffer, ep);
                  }
                  catch (Exception)
                  {
                      return default(UdpReceiveResult);
                  }
              }
           );
        }
        #endregion
 
        #region SNMPプロトコル処理（非同期実行）
        /// <summary>
        /// ノンブロッキングAPIのSNMPプロトコルの要求完了の応答受け取り制御用タスク
        /// </summary>
        public async Task async2_wait() {
            // This completes when the count of pending requests reaches zero: each is counted down
            // by its reply, or after the wait timer has closed the ones still unanswered.
            await _async2Completion.Task;
        }
        /// <summary>
        /// ノンブロッキングAPIのSNMPプロトコルの要求完了の応答受け取り制御用タスクを再定義します。
        /// </summary>
        /// <param name="waitTime"></param>
        public void Async2SendInit(int waitTime)
        {
            // Direct assignment leaves Async2CompletionEvent as the only handler, so completion
            // always reaches the task source created below.
            ReceiveAsync2Event      = Async2CompletionEvent;                               // ReceiveAsync2Eventの初期化
            // A TaskCompletionSource can complete only once, so each batch starts with a new one.
            // Its continuations run on the pool, not inside the reply callback that completes it.
            _async2Completion        = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);       // Task変数の初期化
            // Starts the pending count of the new batch at zero.
            _async2SendCount         = 0;                                      // SNMP送信カウント変数の初期化
            
            // waitTime is in milliseconds and becomes Timer.Interval, which must be greater than
            // zero or setting it throws ArgumentException.
            NewTimer(waitTime);                                                 // タイマー割り込みのタイマーオブジェクトの作成

        }

        /// <summary>
        /// ノンブロッキングAPIのSNMPプロトコルの要求完了の応答受け取り制御用タスクのイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Async2CompletionEvent(Object sender, EventArgs e)
        {
            // This releases every caller awaiting async2_wait. It runs on a socket callback thread.
            _async2Completion.TrySetResult(true);
        }

        /// <summary>
        /// タイマ割込み用のタイマーオブジェクト(なんらかの原因で要求か応答が来ない機器集を同期させるためのタイマーオブジェクト)
        /// を生成します。
        /// </summary>
        /// <param name="waitTime"></param>
        private void NewTimer(int waitTime)
        {
            // タイマオブジェクトを作成
            _async2WaitTimer = new Timer
            {
                Enabled = false,    // 停止状態で作成する
                AutoReset = false,  // 時間経過時に一度だけ実行する
                Interval = waitTime
            };

            // タイマ割り込み先のメソットを定義する
            _async2WaitTimer.Elapsed += OnTimerEvent;
        }

        /// <summary>
        /// タイマー割り込みの発動時に実行されるハンドラ
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnTimerEvent(Object source, ElapsedEventArgs e)
        {
            _async2WaitTimer.Stop();
            // The timer is one-shot (AutoReset false) and only fires if the reply callbacks have
            // not stopped it by bringing the count to zero. The Elapsed handlers that
            // AsyncSnmpManager adds then close the clients of the requests still unanswered, and
            // their callbacks count them down.
        }

        /// <summary>
        /// Sends one request and returns once the send is done, without waiting for the reply.
        /// Usual order: Async2SendInit, then AsyncLoad once per device (changing IpAddress between
        /// calls), then await async2_wait and read the results. All requests share _snmp, so they
        /// carry the same bindings and credentials.
        /// </summary>
        public async Task<int> AsyncLoad(int ope)
        {
            // Stored before the binding check, so it stays set even on SNMP_ERR_PARAMETER.
            _snmp.Operation = ope;
            // 送信するバインディングが登録されていない場合、送受処理を行わせない
            if (_snmp.GetVariableBindingsCount() == 0)
                return Define.SNMP_ERR_PARAMETER;

            // Version handling, discovery and key derivation match Load, so v3 devices can take
            // part in a batch.
            if (_snmp.Ver != SnmpConstants.Version.V3)
                SnmpInit();
            else
            {
                SnmpV3Init();
                if (_snmp.V3AuthEngineId.SequenceEqual(_snmp.V3AuthInitEngineId))
                {
                    var err = V3Negotiate();
                    if (err != SnmpErrors.NoError)
                        return err;
                }
                if (_snmp.V3AuthPassword != string.Empty)
                {
                    if (V3Util.GenerateKeyedHash(_snmp) != SnmpErrors.NoError)
                        return Define.SNMP_ERR_PASSWORD;
                }
            }

            // Raised before encoding so each request of the batch carries a different id.
            _snmp.IncrementRequestId();
            return await AsyncSnmpManager();
        }
        #endregion

        #region SNMPプロトコル処理(非同期・送受)
        /// <summary>
        /// 非同期実行処理
        /// </summary>
        /// <returns></returns>
        private async Task<int> AsyncSnmpManager()
        {
            // The stream holds this request's encoded bytes; it is not shared with other requests
            // of the batch.
            MemoryStream send = new MemoryStream();

            //要求データに変換
            if (_snmp.Ver == SnmpConstants.Version.V3)
            {
                // v3 requests are encoded with the keys derived in AsyncLoad just before.
                if (OidEncodeV3.BerEncodeV3(_snmp, send) != SnmpErrors.NoError)
                    return SnmpErrors.EncodeError;
            }
            else
            {
                var enc = new OidEncode();
                if (enc.BerEncode(_snmp, send) != SnmpErrors.NoError)
                    return SnmpErrors.EncodeError;
            }


            //指定したポートに送信する
            int snmpPort = SnmpPort;
            // _udp is replaced for each request and ends up pointing at the latest one. Earlier
            // clients stay reachable through their pending receive and their timer handler.
            if (IPAddress.TryParse(IpAddress, out var address) &&
                address.AddressFamily == AddressFamily.InterNetworkV6)
                _udp = new UdpClient(AddressFamily.InterNetworkV6);
            else
                _udp = new UdpClient();
            if (IPAddress.TryParse(SpecifyNicIpAddress, out var specifyIpAddress))
            {
                try
                {
                    // A bind failure is caught and the request is sent from an interface the
                    // operating system picks.
                    _udp.Client.Bind(new IPEndPoint(IPAddress.Parse(SpecifyNicIpAddress), 0));
                }
                catch
                {
                }
            }

            //要求送信
            try
            {
                // The send completes before the request is counted, so a failed send never raises
                // the pending count.
                await _udp.SendAsync(send.ToArray(), send.ToArray().Length, IpAddress, snmpPort);
            }
            catch 
            {
                // A client whose send failed is closed here, since no receive will be started on
                // it.
                _udp.Close();
                return SnmpErrors.ConnectionError;
            }

            //応答受信
            lock (_asyncList)
            {
                // A request sent after all earlier ones were answered waits on a new task.
                if (_async2SendCount++ == 0 && _async2Completion.Task.IsCompleted)
                    _async2Completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            // Async2SendInit must run before AsyncLoad, because the timer started here is only
            // created there. The count is raised only after a successful send, so the callback
            // never decrements a request it was not counted for. When the wait time ends, this
            // request's client is closed, which ends its receive.
            var udp = _udp;
            // Each request adds its own handler, so one firing closes every client still open in
            // the batch. Closing a client that was already closed does nothing more.
            _async2WaitTimer.Elapsed += (sender, e) => udp.Close();
            // Start on a timer that is already running does not restart it, so the wait is
            // measured from the first request of the batch.
            _async2WaitTimer.Start();
            try
            {
                // The callback runs on a pool thread when a datagram arrives or the client is
                // closed; the client travels as AsyncState.
                _udp.BeginReceive(ReceiveCallback, _udp);
            }
            catch 
            {
                // Undoes the increment under the same lock the callbacks use, so the count stays
                // consistent with them.
                lock (_asyncList)
                    _async2SendCount--;   // 送信回数を一つ減らす
                // Closes the client whose receive could not be started.
                udp.Close();
                return SnmpErrors.ConnectionError;
            }
            // NoError means the request was sent and is pending, not that a reply arrived.
            return SnmpErrors.NoError;
      }


        /// <summary>
        /// 非同期処理のコールバック関数
        /// </summary>
        /// <param name="ar"></param>
        private void ReceiveCallback(IAsyncResult ar)
        {
            // The client this receive was started on, which is not always the current _udp.
            var udp = (UdpClient)ar.AsyncState;
            // Filled by EndReceive with the sender's endpoint.
            IPEndPoint? remoteEP = null;

            // Replies of one batch may arrive together on several threads. Decoding into _snmp,
            // the result list and the count are taken one callback at a time.
            System.Threading.Monitor.Enter(_asyncList);
            try
            {
                // Throws when this client was closed first, for example by the timer; the catches
                // below handle that case.
                var buf = udp.EndReceive(ar, ref remoteEP);
                if (buf.Length != 0)
                {
                    var data = new AsyncOidData();
                    // Decodes into both _snmp and this reply object; a failed decode drops the
                    // reply.
                    if (OidDecode.BerDecode(_snmp, data, buf) != SnmpErrors.NoError)
                    {
                        udp.Close();
                        return;
                    }

                    // Records the datagram's sender, not IpAddress.
                    data.Address = remoteEP.Address.ToString();
                    // Under the lock taken above, so appends from concurrent callbacks do not
                    // interleave.
                    if (!AsyncCallback)
                        _asyncList.Add(data);   // 注)このオペレーションは、AddIPと、RemoveIPでアクセス競合する危険性がある。
                    else
                        ReceiveAsyncUpdateProgress(data);
                }
                else
                {
                    // A zero-length datagram is not stored; the client is closed and the count
                    // still drops in finally.
                    udp.Close();
                    return;
                }
                // Each client handles exactly one reply and is closed afterwards.
                udp.Close();
                return;
            }
            catch (SocketException)
            {
                // Socket errors close the client; finally still counts the request down.
                udp.Close();
                return;
            }
            catch (ObjectDisposedException)
            {
                // The client was already closed, by the timer or elsewhere, so it is not closed
                // again.
                return;
            }
            catch (Exception)
            {
                // Any other failure, including one thrown by a ReceiveAsyncEvent handler, closes
                // the client.
                udp.Close();
                return;
            }
            finally
            {
                // This runs on every exit path, including ObjectDisposedException, so each
                // BeginReceive that was started takes exactly one off the pending count. When the
                // count reaches zero, the wait timer is stopped and ReceiveAsync2Event is raised,
                // which after Async2SendInit completes the task awaited in async2_wait.
                _async2SendCount--;   // 送信回数を一つ減らす
                // With two requests pending, the first reply takes the count to 1 and the second
                // to 0, which stops the timer and signals completion. If only one reply comes, the
                // timer closes the other client and its callback brings the count to 0.
                if (_async2SendCount == 0)
                {
                    // Stopping here keeps the timer from firing into the next batch started before
                    // it expires.
                    _async2WaitTimer.Stop();
                    // Invokes ReceiveAsync2Event, which is the handler set by Async2SendInit.
                    ReceiveAsync2UpdateProgress();
                }
                // Releases the lock taken at entry on every exit path.
                System.Threading.Monitor.Exit(_asyncList);
            }
        }
        /// <summary>
        /// 非同期Async2Load用の未処理データリストをクリアする(非同期Async2Load用に定義した定義処理用)
        /// </summary>
        public void AsyncListClear()
        {
            // Neither Async2SendInit nor AsyncLoad clears the list, so results of earlier batches
            // stay until this is called.
            _asyncList.Clear();
        }

        /// <summary>
        /// 非同期Async2Load用の未処理データリストの件数を取得する(非同期Async2Load用に定義した定義処理用)
        /// </summary>
        /// <returns></returns>
        public int GetAsyncDataSize()
        {
            // Counts entries added by callbacks so far; read it after async2_wait for a complete
            // batch.
            return _asyncList.Count;
        }

        /// <summary>
        /// 読み出し要求件数別の未処理データリストのサーバー情報別OIDデータを取得する(非同期Async2Load用に定義した定義処理用)
        /// </summary>
        /// <param name="i"></param>
        /// <param name="data"></param>
        /// <returns>処理結果</returns>
        public int GetAsyncValue(int i, ref AsyncOidData data)
        {
            // An index at or past the count returns -1 and leaves data unchanged.
            if (_asyncList.Count <= i)
                return -1;
            // Hands out the stored object itself, not a copy.
            data = _asyncList[i];
            return SnmpErrors.NoError;
        }

        /// <summary>
        /// 未処理データリストのOIDデータをすべて取得する(非同期Async2Load用に定義した定義処理用)
        /// </summary>
        /// <param name="list"></param>
        public void GetAsyncAllValue(ref List<AsyncOidData> list)
        {
            // The caller's variable gets the live list, so later callbacks and clears show up
            // through it.
            list      = _asyncList;
        }
   #endregion

        #region SNMPプロトコル処理－バージョン3(同期・送受信)
        /// <summary>
        /// SNMP V3用初期化
        /// </summary>
        private void SnmpV3Init()
        {
            // Delegates to SnmpBase.Snmpv3Init; every v3 load path calls it before discovery and
            // key derivation.
            _snmp.Snmpv3Init();
        }

        /// <summary>
        /// SNMP V3用クリアー
        /// </summary>
        private void SnmpV3Clear()
        {
            // Delegates to SnmpBase.Snmpv3Clear.
            _snmp.Snmpv3Clear();
        }

        /// <summary>
        /// v3初期化送信メソット
        /// </summary>
        /// <returns></returns>
        private int V3Negotiate()
        {
            // Discovery uses its own stream and client, separate from the request that follows.
            MemoryStream send = new MemoryStream();
            // A report-style request built by OidEncodeV3 to learn the agent's engine id, boots
            // and time.
            var reval = OidEncodeV3.BerEncodeV3Report(_snmp, send);
            if (reval!=SnmpErrors.NoError)
                return SnmpErrors.EncodeError;

            byte[] buf;

            //要求送信
            using var udp = IPAddress.TryParse(IpAddress, out var v3address) &&
                v3address.AddressFamily == AddressFamily.InterNetworkV6
                ? new UdpClient(AddressFamily.InterNetworkV6)
                : new UdpClient();
            // Same optional bind as the other paths; a bind failure is caught and the send goes
            // out unbound.
            if (IPAddress.TryParse(SpecifyNicIpAddress, out var specifyIpAddress))
            {
                try
                {
                    udp.Client.Bind(new IPEndPoint(IPAddress.Parse(SpecifyNicIpAddress), 0));
                }
                catch
                {
                }
            }

            try
            {
                // Reads SnmpPort directly, so discovery goes to the same port as the request after
                // it.
                udp.Send(send.ToArray(), send.ToArray().Length, IpAddress, SnmpPort);
            }
            catch
            {
                return SnmpErrors.ConnectionError;
            }

            //応答受信
            IPEndPoint? ep = null;
            // Discovery waits as long as a normal request does.
            udp.Client.ReceiveTimeout = ReceiveTimeout;
            try
            {
                buf = udp.Receive(ref ep);
            }
            catch
            {
                return SnmpErrors.ConnectionError;
            }

            //応答を解析
            if (buf.Length != 0)
            {
                // Decodes with the v3 decoder, which fills the received engine id, boots and time
                // in _snmp.
                if (OidDecodeV3.BerDecodeV3(_snmp, null, buf) != SnmpErrors.NoError)
                    return SnmpErrors.DecodeError;
            }
            else
            {
                // A zero-length datagram counts as a connection failure.
                return SnmpErrors.ConnectionError;
            }

            //処理終了
            send.Close();

            // v3AuthEngineIdを設定する。
            Buffer.BlockCopy(_snmp.RcvV3AuthEngineId, 0, _snmp.V3AuthEngineId, 0, _snmp.RcvV3AuthEngineId.Length);
            // Copies the learned values into what the next request is encoded with. After this the
            // engine id usually differs from V3AuthInitEngineId, so discovery is skipped on later
            // calls.
            Buffer.BlockCopy(_snmp.RcvV3ContextEngineId, 0, _snmp.V3ContextEngineId, 0,
                _snmp.RcvV3ContextEngineId.Length);
            _snmp.V3AuthEngineBoots = _snmp.RcvV3AuthEngineBoots;
            _snmp.V3AuthEngineTime = _snmp.RcvV3AuthEngineTime;

            // Success here only means the discovery reply decoded; the caller then derives keys
            // and sends the real request.
            return SnmpErrors.NoError;
        }

        /// <summary>
        /// SNMPV3プロトコル送受処理
        /// </summary>
        /// <returns></returns>
        public int Loadv3()
        {
            //SNMP_V3初期化
            SnmpV3Init();
            // Unlike Load, this does not set Operation or check the binding count; it sends
            // whatever _snmp holds.
            if (_snmp.V3AuthEngineId.SequenceEqual(_snmp.V3AuthInitEngineId))
            {
                var err = V3Negotiate();
                if (err != SnmpErrors.NoError)
                    return err;
            }

            //暗号化パスもしくは、認証パスの署名
            if (_snmp.V3AuthPassword != string.Empty)
            {
                // Keys are derived after discovery, so they can use the engine id learned there.
                if (V3Util.GenerateKeyedHash(_snmp) != SnmpErrors.NoError)
                    return Define.SNMP_ERR_PASSWORD;
            }
            // Returns only the exchange status; the agent's error status is left for
            // GetErrorStatus.
            return SnmpManagerv3();
        }
        
        /// <summary>
        /// SNMPV3プロトコル送受メソット
        /// </summary>
        /// <returns></returns>
        private int SnmpManagerv3()
        {
            // A new stream per exchange holds the v3-encoded request.
            MemoryStream send = new MemoryStream();

            //要求データに変換
            _snmp.IncrementRequestId();
            // The request id is raised inside the exchange here, whereas Load raises it in Getmain
            // or Setmain.
            var err = OidEncodeV3.BerEncodeV3(_snmp, send);
            if (err != SnmpErrors.NoError)
                return SnmpErrors.EncodeError;

            //要求送信

            //送信先
            int snmpPort = SnmpPort;
            // The client is disposed when this method returns.
            using var udp = IPAddress.TryParse(IpAddress, out var address) &&
                address.AddressFamily == AddressFamily.InterNetworkV6
                ? new UdpClient(AddressFamily.InterNetworkV6)
                : new UdpClient();
            // Same optional local bind; a failure is caught and the send goes out unbound.
            if (IPAddress.TryParse(SpecifyNicIpAddress, out var specifyIpAddress))
            {
                try
                {
                    udp.Client.Bind(new IPEndPoint(IPAddress.Parse(SpecifyNicIpAddress), 0));
                }
                catch
                {
                }
            }

            try
            {
                udp.Send(send.ToArray(), send.ToArray().Length, IpAddress, snmpPort);
            }
            catch 
            {
                return SnmpErrors.ConnectionError;
            }

            //応答受信
            byte[] buf;
            IPEndPoint? ep = null;
            udp.Client.ReceiveTimeout = ReceiveTimeout;
            try
            {
                // Blocks for up to ReceiveTimeout milliseconds and takes the first datagram on
                // this port.
                buf = udp.Receive(ref ep);
            }
            catch
            {
                return SnmpErrors.ConnectionError;
            }

            //応答を解析
            if (buf.Length != 0)
            {
                // The v3 decoder writes the reply's fields, error status and received engine
                // values into _snmp.
                if (OidDecodeV3.BerDecodeV3(_snmp, null, buf) != SnmpErrors.NoError)
                    return SnmpErrors.DecodeError;
            }
            else
            {
                return SnmpErrors.ConnectionError;
            }
            // NoError means the exchange decoded; ErrSts may still hold an agent error.
            return SnmpErrors.NoError;
        }
        #endregion
   }
}

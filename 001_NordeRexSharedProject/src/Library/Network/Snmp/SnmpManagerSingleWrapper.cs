/*
 * Wraps one process-wide SNMP manager so callers can read and write MIB values on a device with
 * SNMPv1/v2c or v3, as async tasks, blocking calls, per-OID loops, subtree walks or broadcasts. A
 * public method chooses the protocol version and runs the retransmit loop. A private worker then
 * calls SnmpInit to push this wrapper's config and the stored v3 engine data into the shared
 * manager, sends, waits, and builds OidData through CreateMibResult and OidDataToString. After a
 * v3 exchange that gets past the security checks, the engine ID, boots and time are read back into
 * static fields, so the next request from any wrapper starts with them. A static preferred version
 * records which version last answered, and v3 report replies become status codes that decide
 * between resetting the engine ID to try again and returning at once. The broadcast methods
 * instead build a private manager for each broadcast address and local IPv4 address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace Library.Network.Snmp
{
    // ReSharper disable once UnusedMember.Global
    public class SnmpManagerSingleWrapper : IDisposable
    {
        /// <summary>
        /// One static manager serves every wrapper, so each request's settings overwrite the
        /// previous one's. SnmpInit clears its bindings and pending async results before each
        /// request. It lives as long as the class; disposing a wrapper leaves it to the others.
        /// </summary>
        private static readonly SnmpManager Mng = new SnmpManager();

        /// <summary>
        /// This wrapper's settings, read by SnmpInit on every request. Public methods write SnmpVer
        /// into it before each attempt, so afterwards it holds the version of the last attempt, and
        /// the one-by-one methods send with that version.
        /// </summary>
        private readonly SnmpConfig _config = new SnmpConfig();

        // ReSharper disable one InconsistentNaming
        private static readonly byte[] V3AuthEngineId = new byte[12];

        /// <summary>
        /// Context engine ID taken from the last v3 reply and sent back on the next request.
        /// EngineIdClear does not reset it; it resets only the auth engine ID.
        /// </summary>
        private static readonly byte[] V3ContextEngineId = new byte[12];

        /// <summary>
        /// Source of the bytes that EngineIdClear copies into V3AuthEngineId. No code here writes
        /// to it, so every reset restores the same content.
        /// </summary>
        private static readonly byte[] V3AuthInitEngineId = new byte[12];

        /// <summary>
        /// Version tried first when both v1 and v3 are enabled. It is static, so a success on one
        /// wrapper changes the order for every wrapper. Only the value V3 puts v3 first; any other
        /// value leads with v1, and so does the initial V1.
        /// </summary>
        private static int _priorityVersion = SnmpConstants.Version.V1;

        /// <summary>
        /// Engine boots from the last v3 reply. SetSnmpV3EngineInfo sends it back on the next
        /// request, and EngineIdClear leaves it unchanged.
        /// </summary>
        private static int _v3AuthEngineBoots;

        /// <summary>
        /// Engine time from the last v3 reply, kept and sent back together with the boots value.
        /// </summary>
        private static int _v3AuthEngineTime;

        // ReSharper restore one InconsistentNaming
        #region "Constructor/Destructor"

        public SnmpManagerSingleWrapper()
        {
        }

        // ReSharper disable once UnusedMember.Global
        public SnmpManagerSingleWrapper(int timeout, int retry = 0)
        {
            // The same value goes unchanged to Async2SendInit and ReceiveTimeout. The broadcast
            // loads receive it divided by 1000 with integer division.
            _config.Timeout = timeout;
            // Bound of every retry loop: each loop runs max(1, Retransmits) passes. A value of 0
            // or 1 gives one pass, and 3 gives three passes, because count is raised before the
            // check.
            _config.Retransmits = retry;
        }

        // ReSharper disable once MemberCanBeProtected.Global
        // ReSharper disable once UnusedMember.Global
        public SnmpManagerSingleWrapper(SnmpConfig config)
        {
            // Stored by reference, and SnmpVer is assigned on it before each attempt. A caller
            // that holds the same SnmpConfig sees SnmpVer change, and two wrappers given one
            // config share its state.
            _config = config;
        }

        /// <summary>
        /// Neither path frees the shared manager, which every other wrapper goes on using.
        /// </summary>
        ~SnmpManagerSingleWrapper()
        {
            Dispose(false);
        }

        #endregion "Constructor/Destructor"

        // ReSharper disable once MemberCanBeProtected.Global
        #region "Dispose"

        /// <summary>
        ///     リソースの解放
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer would only call Dispose(false), which does
            // nothing more, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free managed resources: the wrapper owns none; Mng is shared by every wrapper.
            }
        }

        #endregion "Dispose"

        #region "Common"

        /// <summary>
        /// Copies this wrapper's config into the shared manager and clears the previous request's
        /// bindings and async results. It must therefore run before any bindings are added; a
        /// binding added earlier would be wiped. Each worker calls it once per request, and the
        /// one-by-one loops call it once per OID.
        /// </summary>
        private void SnmpInit()
        {
            // 基本設定
            Mng.SnmpPort = _config.SnmpPort;
            Mng.SetVer(_config.SnmpVer);
            Mng.VariableBindingsClear();
            Mng.AsyncListClear();
            Mng.Async2SendInit(_config.Timeout);

            // SNMPパケットセット
            if ((_config.SnmpVer == SnmpConstants.Version.V1) || (_config.SnmpVer == SnmpConstants.Version.V2C))
            {
                // Only v1 and v2c carry the communities; v3 gets credentials instead. A version
                // value other than these three gets neither.
                Mng.SetWriteCommunity(_config.WriteCommunity);
                Mng.SetReadCommunity(_config.ReadCommunity);
            }
            else if (_config.SnmpVer == SnmpConstants.Version.V3)
            {
                Mng.SetV3AuthProto(_config.V3AuthProto);
                // Password mode sends the passwords. Any other KeyType sends the binary keys and
                // empties both passwords, so a password left on the shared manager by an earlier
                // request is not sent with the keys.
                if (_config.KeyType == SnmpConfig.SnmpV3KeyType.Password)
                {
                    // SNMP V3鍵付き
                    Mng.SetV3AuthPassword(_config.AuthenticationPassword);
                    Mng.SetV3PrivacyPassword(_config.PrivacyPassword);
                }
                else
                {
                    // SNMP V3鍵なし
                    Mng.SetV3AuthKey(_config.AuthenticationBinaryKey);
                    Mng.SetV3PrivacyKey(_config.PrivacyBinaryKey);
                    Mng.SetV3AuthPassword(string.Empty); // 鍵設定で決めるため、パスワードはクリアする
                    Mng.SetV3PrivacyPassword(string.Empty); // 鍵設定で決めるため、パスワードはクリアする
                }

                Mng.SetV3UserName(_config.UserName);
                Mng.SetV3ContextName(_config.ContextName);
                Mng.SetV3PrivacyProto(_config.V3PrivacyProto);
                // The flag value 7 is sent unchanged on every v3 request, whatever the key type or
                // protocols.
                Mng.SetV3GlobalDataMsgFlag(7);
            }

            // Repetition settings go only to SNMPv2c and v3.
            if ((_config.SnmpVer == SnmpConstants.Version.V2C) || (_config.SnmpVer == SnmpConstants.Version.V3))
            {
                // The repetition values are set again on every request, because SnmpInit may
                // follow a v1 request that skipped them.
                Mng.SetMaxRepetition(_config.MaxRepetitions);
                Mng.SetNonRepeaters(_config.NonRepeaters);
            }

            // Snmp V3のengine id情報設定
            SetSnmpV3EngineInfo();
        }

        /// <summary>
        /// Fills the static engine fields from the manager's last received reply. Callers run it
        /// only after a v3 request that ends without an early security return. The next SnmpInit
        /// sends these values back through SetSnmpV3EngineInfo. The ID arrays are passed for the
        /// manager to fill in place, so the same 12-byte instances are kept.
        /// </summary>
        private static void GetSnmpV3EngineInfo()
        {
            Mng.GetRcvV3AuthEngineId(V3AuthEngineId);
            Mng.GetRcvV3ContextEngineId(V3ContextEngineId);
            _v3AuthEngineBoots = Mng.GetRcvV3AuthEngineBoots();
            _v3AuthEngineTime = Mng.GetRcvV3AuthEngineTime();
        }

        /// <summary>
        /// Runs at the end of every SnmpInit, including v1 and v2c requests, so the manager always
        /// holds the last learned v3 engine data before it sends.
        /// </summary>
        private static void SetSnmpV3EngineInfo()
        {
            Mng.SetV3AuthEngineId(V3AuthEngineId);
            Mng.SetV3ContextEngineId(V3ContextEngineId);
            Mng.SetV3AuthEngineBoots(_v3AuthEngineBoots);
            Mng.SetV3AuthEngineTime(_v3AuthEngineTime);
        }

        /// <summary>
        /// Called when a v3 reply reports an unknown engine ID or a time-window failure. It
        /// overwrites only the auth engine ID, in place, so the next SnmpInit sends the reset ID
        /// while the context ID, boots and time keep their learned values. All 12 bytes are copied,
        /// so no byte from the old ID remains.
        /// </summary>
        private void EngineIdClear()
        {
            Buffer.BlockCopy(V3AuthInitEngineId, 0, V3AuthEngineId, 0, V3AuthInitEngineId.Length);
        }

        #endregion "Common"

        #region "GetOneByOne"
        /// <summary>
        /// Sends each OID in a separate request, with no retries and no fallback to another
        /// version. The version is whatever the last call left in _config.SnmpVer, or the
        /// configured one if no call has run yet.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetOneByOne(string address, List<string> oidList, int getType = 0)
        {
            return await GetDataReal(address, oidList, getType);
        }

        private async Task<Tuple<int, List<OidData>>> GetDataReal(string address, IEnumerable<string> oidList, int getType = 0)
        {
            var mibResult = new List<OidData>();
            var ret = 0;
            // SnmpInit does not set IpAddress, so this single assignment serves every request in
            // the loop.
            Mng.IpAddress = address;
            foreach (var oid in oidList)
            {
                SnmpInit();
                Mng.AsyncCallback = false;
                Mng.SetWant2GetVariableBindings(oid);
                var n = await Mng.AsyncLoad(getType);
                // If an OID cannot be sent, only its entry records ConnectionError; ret is not
                // changed, so the call can still return 0.
                if (n != 0)
                {
                    mibResult.Add(new OidData { Oid = oid, Status = SnmpErrors.ConnectionError });
                    continue;
                }

                await Mng.async2_wait();
                // Index 0, because each request here carries exactly one binding.
                var result = CreateMibResult(0, oid);
                // A time-window or unknown-engine report stops the loop. The entries gathered so
                // far are returned, and the engine data is not read back.
                if (result.Item1 == (int)ESnmpMibStatus.SecurityLevel || result.Item1 == (int)ESnmpMibStatus.EngineId)
                {
                    return new Tuple<int, List<OidData>>(result.Item1, mibResult);
                }

                // ret keeps the last nonzero code. If only the second of three OIDs fails, ret
                // holds that code and all three entries stay in the list.
                if (result.Item1 != 0)
                {
                    ret = result.Item1;
                }

                mibResult.Add(result.Item2);
            }

            if (_config.SnmpVer == SnmpConstants.Version.V3)
            {
                //Snmp V3のengine id情報取得
                GetSnmpV3EngineInfo();
            }

            return new Tuple<int, List<OidData>>(ret, mibResult);
        }

        #endregion "GetOneByOne"

        #region "Get"

        /// <summary>
        /// Sends all OIDs in one request and moves between v1 and v3 according to _priorityVersion.
        /// Example: both versions enabled, priority V1, Retransmits 2. Pass 1 tries v1, then v3,
        /// and both return ConnectionError. Pass 2 repeats this. The call then returns v3's code,
        /// the last attempt's, with an empty list.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> Get(string address, List<string> oidList, int getType = 0)
        {
            var count = 0;
            // Returned only when neither v1 nor v3 is enabled, because then no attempt runs.
            var retVal = SnmpErrors.InternalError;
            var mibResult = new List<OidData>();
            do
            {
                // v3 leads only when both versions are enabled and the last answer came from v3.
                // Otherwise the else branch leads with v1, which also covers the cases where only
                // one version is enabled.
                if (_config.Snmpv1Enable && _config.Snmpv3Enable && (_priorityVersion == SnmpConstants.Version.V3))
                {
                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var ret = await GetDataOnePacketReal(address, oidList, getType);
                        switch (ret.Item1)
                        {
                            // Time-window or unknown-engine report: the auth engine ID is reset
                            // and the code recorded. v1 is then tried in the same pass, and the
                            // reset ID is first sent on the next v3 attempt.
                            case (int)ESnmpMibStatus.SecurityLevel:
                            case (int)ESnmpMibStatus.EngineId:
                                EngineIdClear();
                                break;
                            // Credential reports end the call at once with a null list. There is
                            // no retry and no fallback to v1.
                            case (int)ESnmpMibStatus.Authentication:
                            case (int)ESnmpMibStatus.UserName:
                            case (int)ESnmpMibStatus.Unsupport:
                                return new Tuple<int, List<OidData>>(ret.Item1, null);
                            default:
                                // Any code other than ConnectionError counts as an answer,
                                // including 0 and device error statuses. v3 becomes the preferred
                                // version and its result is returned.
                                if (ret.Item1 != SnmpErrors.ConnectionError)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return ret;
                                }

                                break;
                        }

                        retVal = ret.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var ret = await GetDataOnePacketReal(address, oidList, getType);
                        // For v1, every code other than ConnectionError is returned as the result
                        // and makes v1 preferred.
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return ret;
                        }

                        retVal = ret.Item1;
                    }

                    count++;
                }
                else
                {
                    // Order here is v1, then v3. The priority is updated to whichever version
                    // answers.
                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var ret = await GetDataOnePacketReal(address, oidList, getType);
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return ret;
                        }

                        retVal = ret.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var ret = await GetDataOnePacketReal(address, oidList, getType);
                        switch (ret.Item1)
                        {
                            case (int)ESnmpMibStatus.SecurityLevel:
                            case (int)ESnmpMibStatus.EngineId:
                                EngineIdClear();
                                break;
                            case (int)ESnmpMibStatus.Authentication:
                            case (int)ESnmpMibStatus.UserName:
                            case (int)ESnmpMibStatus.Unsupport:
                                return new Tuple<int, List<OidData>>(ret.Item1, null);
                            default:
                                if (ret.Item1 != SnmpErrors.ConnectionError)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return ret;
                                }

                                break;
                        }

                        retVal = ret.Item1;
                    }

                    count++;
                }
            } while (_config.Retransmits > count);

            // Reached only when every attempt failed. It returns the last attempt's code with an
            // empty list, not a null one.
            return new Tuple<int, List<OidData>>(retVal, mibResult);
        }

        /// <summary>
        /// Uses only the given version. There is no fallback and no change to _priorityVersion, but
        /// the same report handling and retry count apply. When retries run out it returns an empty
        /// list, not a null one.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetEx(string address, List<string> oidList, int snmpVer,
            int getType = 0)
        {
            var count = 0;
            int retVal;
            var mibResult = new List<OidData>();
            do
            {
                _config.SnmpVer = snmpVer;
                var ret = await GetDataOnePacketReal(address, oidList, getType);
                switch (ret.Item1)
                {
                    case (int)ESnmpMibStatus.SecurityLevel:
                    case (int)ESnmpMibStatus.EngineId:
                        EngineIdClear();
                        break;
                    case (int)ESnmpMibStatus.Authentication:
                    case (int)ESnmpMibStatus.UserName:
                    case (int)ESnmpMibStatus.Unsupport:
                        return new Tuple<int, List<OidData>>(ret.Item1, null);
                    default:
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            return ret;
                        }

                        break;
                }

                count++;
                retVal = ret.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, List<OidData>>(retVal, mibResult);
        }

        /// <summary>
        /// Puts every OID into one request. On success the result list follows oidList position by
        /// position. A security-report return leaves it shorter.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> GetDataOnePacketReal(string address, List<string> oidList,
            int getType = 0)
        {
            var mibResult = new List<OidData>();
            SnmpInit();
            Mng.AsyncCallback = false;
            Mng.IpAddress = address;
            // Bindings are added after SnmpInit in list order, so the reply's binding i is read
            // back with OID i.
            oidList.ForEach(x =>
            {
                Mng.SetWant2GetVariableBindings(x);
            });
            var ret = await Mng.AsyncLoad(getType);
            // A send failure returns its code with an empty list and skips the engine read-back.
            if (ret != 0)
            {
                return new Tuple<int, List<OidData>>(ret, mibResult);
            }

            await Mng.async2_wait();
            // Pairs each OID with its position, so CreateMibResult reads the binding at the same
            // index.
            foreach (var data in oidList.Select((value, index) => new { value, index }))
            {
                var result = CreateMibResult(data.index, data.value);
                // A time-window or unknown-engine report stops at once, so the caller can reset
                // the ID and retry.
                if (result.Item1 == (int)ESnmpMibStatus.SecurityLevel || result.Item1 == (int)ESnmpMibStatus.EngineId)
                {
                    return new Tuple<int, List<OidData>>(result.Item1, mibResult);
                }

                // Any other nonzero code, such as a credential report that comes with a null
                // entry, replaces ret. The entry is still added.
                if (result.Item1 != 0)
                {
                    ret = result.Item1;
                }

                mibResult.Add(result.Item2);
            }

            if (_config.SnmpVer == SnmpConstants.Version.V3)
            {
                //Snmp V3のengine id情報取得
                GetSnmpV3EngineInfo();
            }

            return new Tuple<int, List<OidData>>(ret, mibResult);
        }

        /// <summary>
        /// Returns the first entry, or null when the list is null (credential reports) or empty
        /// (retries exhausted or send failure).
        /// </summary>
        public async Task<Tuple<int, OidData>> Get(string address, string oid, int getType = 0)
        {
            var list = new List<string> { oid };
            var ret = await Get(address, list, getType);
            var first = (ret.Item2 != null && ret.Item2.Count > 0) ? ret.Item2[0] : null;
            return new Tuple<int, OidData>(ret.Item1, first);
        }

        /// <summary>
        /// The parameter order here is getType, then snmpVer. The list overload it calls takes
        /// snmpVer first, so the arguments are swapped when forwarded.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetEx(string address, string oid, int getType, int snmpVer)
        {
            var list = new List<string> { oid };
            return await GetEx(address, list, snmpVer, getType);
        }

        /// <summary>
        ///     v3コマンド応答の"Report"の原因を判別し返却する。
        /// </summary>
        /// <param name="oid"></param>
        /// <returns></returns>
        private static int CheckReport(string oid)
        {
            // Maps a v3 report's usmStats OID to the status code that the callers' switch
            // statements act on.
            int ret;
            var error = new Dictionary<string, int>
            {
                [Snmpv3Constants.UsmStatsNotInTimeWindows] = (int)ESnmpMibStatus.SecurityLevel,
                [Snmpv3Constants.UsmStatsUnknownEngineIDs] = (int)ESnmpMibStatus.EngineId,
                [Snmpv3Constants.UsmStatsUnknownUserNames] = (int)ESnmpMibStatus.UserName,
                [Snmpv3Constants.UsmStatsUnsupportedSecLevels] = (int)ESnmpMibStatus.Unsupport,
                [Snmpv3Constants.UsmStatsWrongDigests] = (int)ESnmpMibStatus.Authentication
            };
            // Finds no match for an OID outside the table and returns the default pair, whose Key
            // is null.
            var item = error.FirstOrDefault(x => x.Key == oid);
            if (item.Key == null)
            {
                // An unrecognised report OID yields Nothing, and the manager is not called.
                ret = (int)ESnmpMibStatus.Nothing;
            }
            else
            {
                // Called on the manager only when the report OID is one of the five above, before
                // the mapped code is returned.
                Mng.SetV3AuthData();
                ret = item.Value;
            }

            return ret;
        }

        /// <summary>
        /// List variant used by SetDataReal. It walks every binding in the reply, and the given OID
        /// is used only for the single entry built on an error.
        /// </summary>
        private static Tuple<int, List<OidData>> CreateMibResult(string oid)
        {
            var retVal = 0;
            var mibResult = new List<OidData>();
            var asyncData = new AsyncOidData();
            // SnmpInit cleared the async list before the request was sent, so slot 0 is read as
            // this request's reply.
            var ret = Mng.GetAsyncValue(0, ref asyncData);
            if (ret == 0)
            {
                if (asyncData.ErrSts == 0)
                {
                    var i = 0;
                    var oidData = asyncData.GetValue(i);
                    while (oidData != null)
                    {
                        // The check runs per binding, but the first report returns the CheckReport
                        // code with a null list.
                        if (Mng.GetRcvOperation() == SnmpConstants.Operation.Report)
                        {
                            return new Tuple<int, List<OidData>>(CheckReport(oidData.Oid), null);
                        }

                        oidData = OidDataToString(oidData);
                        // For these four statuses the returned code is the binding's raw Syntax
                        // value, not the status. A later such binding overwrites the code set by
                        // an earlier one.
                        if ((oidData.Status == (int)ESnmpMibStatus.IpAddress)
                            || (oidData.Status == (int)ESnmpMibStatus.EndOfMibView)
                            || (oidData.Status == (int)ESnmpMibStatus.NoSuchObject)
                            || (oidData.Status == (int)ESnmpMibStatus.NoSuchInstance))
                        {
                            retVal = oidData.Syntax;
                        }

                        mibResult.Add(oidData);
                        i++;
                        oidData = asyncData.GetValue(i);
                    }
                }
                else
                {
                    // Device error status: a single entry with the requested OID carries the
                    // status, which is also the code.
                    var oidData = new OidData { Oid = oid, Status = asyncData.ErrSts };
                    mibResult.Add(oidData);
                    retVal = asyncData.ErrSts;
                }
            }
            else
            {
                // No async value could be read: a single ConnectionError entry is returned.
                var oidData = new OidData { Oid = oid, Status = SnmpErrors.ConnectionError };
                retVal = SnmpErrors.ConnectionError;
                mibResult.Add(oidData);
            }

            return new Tuple<int, List<OidData>>(retVal, mibResult);
        }

        #endregion "Get"

        #region "GetSync"

        /// <summary>
        /// Blocking counterpart of the single-OID Get. It uses the same version order, report
        /// handling and retry count, but goes through Load instead of AsyncLoad. It returns only
        /// the first entry of the reply.
        /// </summary>
        public Tuple<int, OidData> GetSync(string address, string oid, int getType = 0)
        {
            var count = 0;
            var retVal = SnmpErrors.InternalError;
            do
            {
                if (_config.Snmpv1Enable && _config.Snmpv3Enable && (_priorityVersion == SnmpConstants.Version.V3))
                {
                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var ret = GetDataRealSync(address, oid, getType);
                        switch (ret.Item1)
                        {
                            case (int)ESnmpMibStatus.SecurityLevel:
                            case (int)ESnmpMibStatus.EngineId:
                                EngineIdClear();
                                break;
                            case (int)ESnmpMibStatus.Authentication:
                            case (int)ESnmpMibStatus.UserName:
                            case (int)ESnmpMibStatus.Unsupport:
                                return new Tuple<int, OidData>(ret.Item1, null);
                            default:
                                if (ret.Item1 != SnmpErrors.ConnectionError)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    // The ?[0] yields null when the worker returned a null list.
                                    return new Tuple<int, OidData>(ret.Item1, ret.Item2?[0]);
                                }

                                break;
                        }

                        retVal = ret.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var ret = GetDataRealSync(address, oid, getType);
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return new Tuple<int, OidData>(ret.Item1, ret.Item2?[0]);
                        }

                        retVal = ret.Item1;
                    }

                    count++;
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var ret = GetDataRealSync(address, oid, getType);
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return new Tuple<int, OidData>(ret.Item1, ret.Item2?[0]);
                        }

                        retVal = ret.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var ret = GetDataRealSync(address, oid, getType);
                        switch (ret.Item1)
                        {
                            case (int)ESnmpMibStatus.SecurityLevel:
                            case (int)ESnmpMibStatus.EngineId:
                                EngineIdClear();
                                break;
                            case (int)ESnmpMibStatus.Authentication:
                            case (int)ESnmpMibStatus.UserName:
                            case (int)ESnmpMibStatus.Unsupport:
                                return new Tuple<int, OidData>(ret.Item1, null);
                            default:
                                if (ret.Item1 != SnmpErrors.ConnectionError)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return new Tuple<int, OidData>(ret.Item1, ret.Item2?[0]);
                                }

                                break;
                        }

                        retVal = ret.Item1;
                    }

                    count++;
                }
            } while (_config.Retransmits > count);

            // After all retries fail, the data is null here, while Get returns an empty list.
            return new Tuple<int, OidData>(retVal, null);
        }

        /// <summary>
        /// SnmpVer is set once before the loop; SnmpInit only reads it, so each pass uses the same
        /// version. When retries run out the list is null, unlike GetEx.
        /// </summary>
        public Tuple<int, List<OidData>> GetExSync(string address, string oid, int getType, int snmpVer)
        {
            var count = 0;
            int retVal;
            _config.SnmpVer = snmpVer;
            do
            {
                var ret = GetDataRealSync(address, oid, getType);
                switch (ret.Item1)
                {
                    case (int)ESnmpMibStatus.SecurityLevel:
                    case (int)ESnmpMibStatus.EngineId:
                        EngineIdClear();
                        break;
                    case (int)ESnmpMibStatus.Authentication:
                    case (int)ESnmpMibStatus.UserName:
                    case (int)ESnmpMibStatus.Unsupport:
                        return new Tuple<int, List<OidData>>(ret.Item1, null);
                    default:
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            return ret;
                        }

                        break;
                }

                count++;
                retVal = ret.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, List<OidData>>(retVal, null);
        }

        /// <summary>
        /// Blocking variant. ReceiveTimeout is set from the config on each call, and a failed Load
        /// returns its code with a null list.
        /// </summary>
        private Tuple<int, List<OidData>> GetDataRealSync(string address, string oid, int getType = 0)
        {
            SnmpInit();
            // ReceiveTimeout bounds the blocking Load, while the async workers pass the timeout to
            // Async2SendInit instead.
            Mng.ReceiveTimeout = _config.Timeout;
            Mng.IpAddress = address;
            Mng.SetWant2GetVariableBindings(oid);
            // Load takes the same operation code as AsyncLoad does in the async paths.
            var ret = Mng.Load(getType);
            if (ret != 0)
            {
                return new Tuple<int, List<OidData>>(ret, null);
            }

            // Builds the result from the manager's last received reply and its error status, not
            // from the async list.
            var retVal = CreateMibResultSync(oid);
            if (_config.SnmpVer == SnmpConstants.Version.V3)
            {
                //Snmp V3のengine id情報取得
                GetSnmpV3EngineInfo();
            }

            return new Tuple<int, List<OidData>>(retVal.Item1, retVal.Item2);
        }

        #endregion "GetSync"

        #region "Common"

        /// <summary>
        /// Fills StringValue, HexValue and usually Status on the given object and returns that same
        /// instance. HexValue stays empty except for octet strings.
        /// </summary>
        private static OidData OidDataToString(OidData data)
        {
            var strValue = string.Empty;
            var hexValue = string.Empty;
            switch (data.Syntax)
            {
                case SnmpConstants.Syntax.Integer:
                case (int)ESnmpMibDataType.Integer32:
                case SnmpConstants.Syntax.Counter:
                case SnmpConstants.Syntax.Gauge:
                case (int)ESnmpMibDataType.Unsigned32:
                    // Numeric syntaxes are all printed as the decimal value of IntValue.
                    strValue = data.IntValue.ToString();
                    data.Status = (int)ESnmpMibStatus.Noraml;
                    break;
                case SnmpConstants.Syntax.OctetString:
                    // The bytes become hex text without separators. For example, bytes 0x0A and
                    // 0xFF give "0AFF", while StringValue keeps the text form.
                    hexValue = BitConverter.ToString(data.OstringByte).Replace("-", string.Empty);
                    strValue = data.Ostring;
                    data.Status = (int)ESnmpMibStatus.Noraml;
                    break;
                case SnmpConstants.Syntax.ObjectIdentifier:
                    strValue = (data.Size == SnmpConst.SNMP_SIZE_SYNTAX_IPADDR) ? string.Join(".", data.OstringByte) : data.Ostring;
                    data.Ostring = strValue;
                    data.Status = (int)ESnmpMibStatus.Noraml;
                    break;
                case SnmpConstants.Syntax.Timeticks:
                    // Counts in hundredths of a second. Example 9000123: 1 day with remainder
                    // 360123, then 1 hour with remainder 123, then 0 minutes, then 1 second,
                    // giving "1 days 1h:0m:1s." The leftover hundredths are dropped, and Status is
                    // left as received.
                    var tTicks = (uint)data.IntValue;
                    var days = tTicks / 8640000;
                    var tmpTicks = tTicks % 8640000;
                    var hours = tmpTicks / 360000;
                    tmpTicks = tmpTicks % 360000;
                    var mins = tmpTicks / 6000;
                    tmpTicks = tmpTicks % 6000;
                    var secs = tmpTicks / 100;
                    strValue = $"{days} days {hours}h:{mins}m:{secs}s.";
                    break;
                case SnmpConstants.NoSuchObject:
                    // These three exception markers set only Status and leave StringValue empty.
                    data.Status = (int)ESnmpMibStatus.NoSuchObject;
                    break;
                case SnmpConstants.NoSuchInstance:
                    data.Status = (int)ESnmpMibStatus.NoSuchInstance;
                    break;
                case SnmpConstants.EndofMibView:
                    data.Status = (int)ESnmpMibStatus.EndOfMibView;
                    break;
                case SnmpConstants.Syntax.Sequence:
                    // The Sequence syntax gets the IpAddress status. Together with the three
                    // markers above, this is one of the statuses for which callers report the
                    // Syntax as the result code.
                    data.Status = (int)ESnmpMibStatus.IpAddress;
                    break;
                default:
                    // Any other syntax is shown as its Ostring text and marked normal.
                    strValue = data.Ostring;
                    data.Status = (int)ESnmpMibStatus.Noraml;
                    break;
            }

            data.StringValue = strValue;
            data.HexValue = hexValue;
            return data;
        }

        /// <summary>
        /// Blocking counterpart of the list CreateMibResult. It walks the reply through GetValue
        /// until it returns null, with the same report, status and error handling.
        /// </summary>
        private static Tuple<int, List<OidData>> CreateMibResultSync(string oid)
        {
            var retVal = 0;
            var mibResult = new List<OidData>();
            if (Mng.GetErrorStatus() == 0)
            {
                var i = 0;
                var oidData = Mng.GetValue(i);
                while (oidData != null)
                {
                    if (Mng.GetRcvOperation() == SnmpConstants.Operation.Report)
                    {
                        return new Tuple<int, List<OidData>>(CheckReport(oidData.Oid), null);
                    }

                    oidData = OidDataToString(oidData);
                    if ((oidData.Status == (int)ESnmpMibStatus.IpAddress)
                        || (oidData.Status == (int)ESnmpMibStatus.EndOfMibView)
                        || (oidData.Status == (int)ESnmpMibStatus.NoSuchObject)
                        || (oidData.Status == (int)ESnmpMibStatus.NoSuchInstance))
                    {
                        retVal = oidData.Syntax;
                    }

                    mibResult.Add(oidData);
                    i++;
                    oidData = Mng.GetValue(i);
                }
            }
            else
            {
                // A nonzero error status yields a single entry with the requested OID, and the
                // status becomes the code.
                var oidData = new OidData { Oid = oid, Status = Mng.GetErrorStatus() };
                mibResult.Add(oidData);
                retVal = Mng.GetErrorStatus();
            }

            return new Tuple<int, List<OidData>>(retVal, mibResult);
        }

        /// <summary>
        /// Reads the binding at position id from this request's async reply and returns it as a
        /// single entry with a code.
        /// </summary>
        private static Tuple<int, OidData> CreateMibResult(int id, string oid, int getType = 0)
        {
            var retVal = 0;
            // This prepared entry is what is returned only on the error paths below. On success it
            // is replaced by the converted reply.
            var mibResult = new OidData { Oid = oid };
            var asyncData = new AsyncOidData();
            var ret = Mng.GetAsyncValue(0, ref asyncData);
            if (ret == 0)
            {
                if (asyncData.ErrSts == 0)
                {
                    var oidData = asyncData.GetValue(id);
                    if (oidData != null)
                    {
                        if (Mng.GetRcvOperation() == SnmpConstants.Operation.Report)
                        {
                            return new Tuple<int, OidData>(CheckReport(oidData.Oid), null);
                        }

                        if (getType == 1)
                        {
                            mibResult.Oid = oidData.Oid;
                        }

                        mibResult.Syntax = oidData.Syntax;
                        // mibResult now refers to the reply's own object, so the entry carries the
                        // OID from the reply rather than the requested one. GetTreeData relies on
                        // this to step to the next OID.
                        mibResult = OidDataToString(oidData);
                        // The same rule as in the list variant: these statuses make the code the
                        // Syntax value.
                        if ((oidData.Status == (int)ESnmpMibStatus.IpAddress)
                            || (oidData.Status == (int)ESnmpMibStatus.EndOfMibView)
                            || (oidData.Status == (int)ESnmpMibStatus.NoSuchObject)
                            || (oidData.Status == (int)ESnmpMibStatus.NoSuchInstance))
                        {
                            retVal = oidData.Syntax;
                        }
                    }
                    else
                    {
                        // The reply has no binding at this position, which is treated as
                        // ConnectionError.
                        retVal = SnmpErrors.ConnectionError;
                        mibResult.Status = SnmpErrors.ConnectionError;
                    }
                }
                else
                {
                    mibResult.Status = asyncData.ErrSts;
                    // A device error status is copied into both the entry and the code, and no
                    // binding is read.
                    retVal = asyncData.ErrSts;
                }
            }
            else
            {
                retVal = SnmpErrors.ConnectionError;
                mibResult.Status = SnmpErrors.ConnectionError;
            }

            return new Tuple<int, OidData>(retVal, mibResult);
        }

        #endregion "Common"

        #region "Set"

        /// <summary>
        /// Writes one value, using the same version order, report handling and retries as Get. It
        /// returns the first entry that the reply echoes, or null when all attempts fail.
        /// </summary>
        public async Task<Tuple<int, OidData>> Set(string address, OidData oid)
        {
            var count = 0;
            var retVal = SnmpErrors.InternalError;
            // Built once and reused for every attempt, so each retry sends the same binding.
            var list = new List<OidData> { oid };
            do
            {
                if (_config.Snmpv1Enable && _config.Snmpv3Enable && (_priorityVersion == SnmpConstants.Version.V3))
                {
                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var ret = await SetDataReal(address, list);
                        switch (ret.Item1)
                        {
                            case (int)ESnmpMibStatus.SecurityLevel:
                            case (int)ESnmpMibStatus.EngineId:
                                EngineIdClear();
                                break;
                            case (int)ESnmpMibStatus.Authentication:
                            case (int)ESnmpMibStatus.UserName:
                            case (int)ESnmpMibStatus.Unsupport:
                                return new Tuple<int, OidData>(ret.Item1, null);
                            default:
                                if (ret.Item1 != SnmpErrors.ConnectionError)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return new Tuple<int, OidData>(ret.Item1, ret.Item2?[0]);
                                }

                                break;
                        }

                        retVal = ret.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var ret = await SetDataReal(address, list);
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return new Tuple<int, OidData>(ret.Item1, ret.Item2?[0]);
                        }

                        retVal = ret.Item1;
                    }

                    count++;
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var ret = await SetDataReal(address, list);
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return new Tuple<int, OidData>(ret.Item1, ret.Item2?[0]);
                        }

                        retVal = ret.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var ret = await SetDataReal(address, list);
                        switch (ret.Item1)
                        {
                            case (int)ESnmpMibStatus.SecurityLevel:
                            case (int)ESnmpMibStatus.EngineId:
                                EngineIdClear();
                                break;
                            case (int)ESnmpMibStatus.Authentication:
                            case (int)ESnmpMibStatus.UserName:
                            case (int)ESnmpMibStatus.Unsupport:
                                return new Tuple<int, OidData>(ret.Item1, null);
                            default:
                                if (ret.Item1 != SnmpErrors.ConnectionError)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return new Tuple<int, OidData>(ret.Item1, ret.Item2?[0]);
                                }

                                break;
                        }

                        retVal = ret.Item1;
                    }

                    count++;
                }
            } while (_config.Retransmits > count);

            return new Tuple<int, OidData>(retVal, null);
        }

        /// <summary>
        /// Writes one value with a fixed version. There is no fallback and no change to
        /// _priorityVersion.
        /// </summary>
        public async Task<Tuple<int, OidData>> SetEx(string address, OidData oid, int snmpVer)
        {
            var count = 0;
            int retVal;
            var list = new List<OidData> { oid };
            do
            {
                _config.SnmpVer = snmpVer;
                var ret = await SetDataReal(address, list);
                switch (ret.Item1)
                {
                    case (int)ESnmpMibStatus.SecurityLevel:
                    case (int)ESnmpMibStatus.EngineId:
                        EngineIdClear();
                        break;
                    case (int)ESnmpMibStatus.Authentication:
                    case (int)ESnmpMibStatus.UserName:
                    case (int)ESnmpMibStatus.Unsupport:
                        return new Tuple<int, OidData>(ret.Item1, null);
                    default:
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            return new Tuple<int, OidData>(ret.Item1, ret.Item2?[0]);
                        }

                        break;
                }

                count++;
                retVal = ret.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, OidData>(retVal, null);
        }

        /// <summary>
        /// Writes the whole list in one request, with the same version logic as the single-value
        /// Set. When retries run out the list is null, unlike Get.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> Set(string address, List<OidData> oids)
        {
            var count = 0;
            var retVal = SnmpErrors.InternalError;
            do
            {
                if (_config.Snmpv1Enable && _config.Snmpv3Enable && (_priorityVersion == SnmpConstants.Version.V3))
                {
                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var ret = await SetDataReal(address, oids);
                        switch (ret.Item1)
                        {
                            case (int)ESnmpMibStatus.SecurityLevel:
                            case (int)ESnmpMibStatus.EngineId:
                                EngineIdClear();
                                break;
                            case (int)ESnmpMibStatus.Authentication:
                            case (int)ESnmpMibStatus.UserName:
                            case (int)ESnmpMibStatus.Unsupport:
                                return new Tuple<int, List<OidData>>(ret.Item1, null);
                            default:
                                if (ret.Item1 != SnmpErrors.ConnectionError)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return ret;
                                }

                                break;
                        }

                        retVal = ret.Item1;
                    }

                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var ret = await SetDataReal(address, oids);
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return ret;
                        }

                        retVal = ret.Item1;
                    }

                    count++;
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var ret = await SetDataReal(address, oids);
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return ret;
                        }

                        retVal = ret.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var ret = await SetDataReal(address, oids);
                        switch (ret.Item1)
                        {
                            case (int)ESnmpMibStatus.SecurityLevel:
                            case (int)ESnmpMibStatus.EngineId:
                                EngineIdClear();
                                break;
                            case (int)ESnmpMibStatus.Authentication:
                            case (int)ESnmpMibStatus.UserName:
                            case (int)ESnmpMibStatus.Unsupport:
                                return new Tuple<int, List<OidData>>(ret.Item1, null);
                            default:
                                if (ret.Item1 != SnmpErrors.ConnectionError)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return ret;
                                }

                                break;
                        }

                        retVal = ret.Item1;
                    }

                    count++;
                }
            } while (_config.Retransmits > count);

            return new Tuple<int, List<OidData>>(retVal, null);
        }

        /// <summary>
        /// Fixed-version form of the list Set, returning a null list after the last failed attempt.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> SetEx(string address, List<OidData> oids, int snmpVer)
        {
            var count = 0;
            int retVal;
            do
            {
                _config.SnmpVer = snmpVer;
                var ret = await SetDataReal(address, oids);
                switch (ret.Item1)
                {
                    case (int)ESnmpMibStatus.SecurityLevel:
                    case (int)ESnmpMibStatus.EngineId:
                        EngineIdClear();
                        break;
                    case (int)ESnmpMibStatus.Authentication:
                    case (int)ESnmpMibStatus.UserName:
                    case (int)ESnmpMibStatus.Unsupport:
                        return new Tuple<int, List<OidData>>(ret.Item1, null);
                    default:
                        if (ret.Item1 != SnmpErrors.ConnectionError)
                        {
                            return ret;
                        }

                        break;
                }

                count++;
                retVal = ret.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, List<OidData>>(retVal, null);
        }

        /// <summary>
        /// Sends every binding in one Set request. oids must not be empty, because oids[0] is read
        /// for the error entry.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> SetDataReal(string address, List<OidData> oids)
        {
            SnmpInit();
            Mng.IpAddress = address;
            Mng.AsyncCallback = false;
            oids.ForEach(x =>
            {
                // SetVariableBindings sends each OidData with its value, while the get paths add
                // bare OIDs.
                Mng.SetVariableBindings(x);
            });
            // The operation code Set goes where the get paths pass getType.
            var ret = await Mng.AsyncLoad(SnmpConstants.Operation.Set);
            if (ret != 0)
            {
                return new Tuple<int, List<OidData>>(ret, null);
            }

            await Mng.async2_wait();
            var result = CreateMibResult(oids[0].Oid);
            if (result.Item1 == (int)ESnmpMibStatus.SecurityLevel || result.Item1 == (int)ESnmpMibStatus.EngineId)
            {
                // Security reports return a null list here, while GetDataOnePacketReal returns the
                // entries it already has.
                return new Tuple<int, List<OidData>>(result.Item1, null);
            }

            if (result.Item1 != 0)
            {
                ret = result.Item1;
            }

            if (_config.SnmpVer == SnmpConstants.Version.V3)
            {
                //Snmp V3のengine id情報取得
                GetSnmpV3EngineInfo();
            }

            // On success the list holds every binding echoed in the reply, and ret is 0 unless a
            // binding changed the code.
            return new Tuple<int, List<OidData>>(ret, result.Item2);
        }

        #endregion Set

        #region "SetOneByOne"
        /// <summary>
        /// Writes each OidData in a separate Set request, with no retries or version fallback,
        /// using the version currently in _config.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> SetOneByOne(string address, List<OidData> oids)
        {
            return await SetDataRealOneByOne(address, oids);
        }

        private async Task<Tuple<int, List<OidData>>> SetDataRealOneByOne(string address, List<OidData> oids)
        {
            var mibResult = new List<OidData>();
            var ret = 0;
            Mng.IpAddress = address;
            foreach (var oid in oids)
            {
                SnmpInit();
                Mng.AsyncCallback = false;
                Mng.SetVariableBindings(oid);
                // A send failure is recorded only in that entry's Status, and the loop moves on to
                // the next value.
                var n = await Mng.AsyncLoad(SnmpConstants.Operation.Set);
                if (n != 0)
                {
                    mibResult.Add(new OidData { Oid = oid.Oid, Status = SnmpErrors.ConnectionError });
                    continue;
                }

                await Mng.async2_wait();
                // Each request has one binding, so index 0 is read and the requested OID labels
                // any error entry.
                var result = CreateMibResult(0, oid.Oid);
                if (result.Item1 == (int)ESnmpMibStatus.SecurityLevel || result.Item1 == (int)ESnmpMibStatus.EngineId)
                {
                    return new Tuple<int, List<OidData>>(result.Item1, mibResult);
                }

                if (result.Item1 != 0)
                {
                    ret = result.Item1;
                }

                mibResult.Add(result.Item2);
            }

            if (_config.SnmpVer == SnmpConstants.Version.V3)
            {
                //Snmp V3のengine id情報取得
                GetSnmpV3EngineInfo();
            }

            return new Tuple<int, List<OidData>>(ret, mibResult);
        }

        #endregion "SetOneByOne"
        #region "GetTreeData"

        /// <summary>
        /// Walks the subtree under startOid by calling the single-OID Get with getType 1 again and
        /// again. Each kept reply's OID becomes the next request, so the list comes back in reply
        /// order.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetTreeData(string address, string startOid)
        {
            // count is shared by every step of the walk and is never reset. Once one step has used
            // up the retries, each later step gets a single pass.
            var count = 0;
            int retVal;
            var mibresult = new List<OidData>();
            var nextOid = startOid;
            while (true)
            {
                // Starts as -1 with no data at each step, so a v3 attempt without bulk, which sends
                // nothing, counts as no answer instead of reusing the previous step's reply.
                var ret = new Tuple<int, OidData>(SnmpErrors.ConnectionError, null);
                while (true)
                {
                    if (_config.Snmpv1Enable && _config.Snmpv3Enable && (_priorityVersion == SnmpConstants.Version.V3))
                    {
                        if (_config.Snmpv3Enable)
                        {
                            if (_config.UseBulk)
                            {
                                // Get does its own version choice and retries. This loop only
                                // decides whether to call it, and on the v3 side it calls only
                                // when UseBulk is set.
                                ret = await Get(address, nextOid, 1);
                            }

                            if (ret.Item1 != SnmpErrors.ConnectionError)
                            {
                                _priorityVersion = SnmpConstants.Version.V3;
                                break;
                            }
                        }

                        if (_config.Snmpv1Enable)
                        {
                            ret = await Get(address, nextOid, 1);
                            if (ret.Item1 != SnmpErrors.ConnectionError)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                break;
                            }
                        }

                        count++;
                    }
                    else
                    {
                        if (_config.Snmpv1Enable)
                        {
                            ret = await Get(address, nextOid, 1);
                            if (ret.Item1 != SnmpErrors.ConnectionError)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                break;
                            }
                        }

                        if (_config.Snmpv3Enable)
                        {
                            if (_config.UseBulk)
                            {
                                ret = await Get(address, nextOid, 1);
                            }

                            if (ret.Item1 != SnmpErrors.ConnectionError)
                            {
                                _priorityVersion = SnmpConstants.Version.V3;
                                break;
                            }
                        }

                        count++;
                    }

                    // The loop runs again while the shared count is below Retransmits. Otherwise
                    // the last ret is kept.
                    if (_config.Retransmits > count)
                    {
                        continue;
                    }

                    break;
                }

                retVal = ret.Item1;
                // The walk stops on any nonzero result, on a reply whose OID equals the one just
                // asked for, or on one that is no longer below startOid. With startOid
                // "1.3.6.1.2.1.1", a reply of "1.3.6.1.2.1.1.1.0" is kept and asked from next,
                // while "1.3.6.1.2.1.2.1.0" or "1.3.6.1.2.1.10.1.0" ends the walk and is not added.
                if ((retVal != 0) || (nextOid == ret.Item2.Oid) || (ret.Item2.Oid.IndexOf(startOid + ".", StringComparison.Ordinal) != 0))
                {
                    break;
                }

                // The reply is kept and becomes the next request. Because a reply equal to the
                // request stops the walk, each step moves forward instead of asking for the same
                // OID forever.
                mibresult.Add(ret.Item2);
                nextOid = ret.Item2.Oid;
            }

            // A walk that leaves the subtree normally returns 0. One ended by a failure or an
            // end-of-view marker returns that code, together with every entry kept before it.
            return new Tuple<int, List<OidData>>(retVal, mibresult);
        }

        #endregion "GetTreeData"
        #region "Broadcast"

        /// <summary>
        /// Convenience form that sends to one broadcast address.
        /// </summary>
        public List<AsyncOidData> BroadcastGet(string broadcast, List<string> oids)
        {
            var broadcastList = new List<string> { broadcast };
            return BroadcastGet(broadcastList, oids);
        }

        /// <summary>
        /// Sends one read request to each broadcast address from each local IPv4 interface, and
        /// gathers every reply from all of them.
        /// </summary>
        public List<AsyncOidData> BroadcastGet(List<string> broadcastList, List<string> oids)
        {
            // Each task adds its manager here. The list is read only after Task.WaitAll returns.
            var snmps = new List<SnmpManager>();
            var hostName = Dns.GetHostName();
            // Only IPv4 addresses of the local host are used, so IPv6 interfaces send nothing.
            // With no IPv4 address there are no tasks, and the result is an empty list.
            var ipList = Dns.GetHostAddresses(hostName).Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToList();
            // One task runs for each pair of broadcast address and local IP. With 2 broadcast
            // addresses and 3 local addresses, 6 managers send at the same time.
            Task.WaitAll(broadcastList.SelectMany(broadcast => ipList, (broadcast, ip) => Task.Run(() =>
               {
                   // Each task uses a new private manager, so neither the shared Mng nor the
                   // stored v3 engine data is touched. Only the read community is set, so these
                   // requests use no v3 credentials.
                   var mng = new SnmpManager { ReceiveTimeout = _config.Timeout };
                   mng.SetReadCommunity(_config.ReadCommunity);
                   oids.ForEach(x =>
                   {
                       mng.SetWant2GetVariableBindings(x);
                   });
                   mng.SpecifyNicIpAddress = ip.ToString();
                   // The timeout is divided with integer division, so 2500 becomes 2 and any value
                   // below 1000 becomes 0.
                   mng.BroadCastLoad(broadcast, _config.Timeout / 1000);
                   // The lock is needed because tasks finish concurrently and List is not
                   // thread-safe. The order follows the order in which the tasks finish.
                   lock (snmps)
                   {
                       snmps.Add(mng);
                   }
               })).ToArray());
            var list = new List<AsyncOidData>();
            foreach (var mng in snmps)
            {
                // All replies from each manager are appended before that manager is disposed.
                list.AddRange(mng.GetBroadCastAllValue());
                mng.Dispose();
            }

            return list;
        }

        /// <summary>
        /// Convenience form that writes to one broadcast address.
        /// </summary>
        public List<AsyncOidData> BroadcastSet(string broadcast, List<OidData> oids)
        {
            var broadcastList = new List<string> { broadcast };
            return BroadcastSet(broadcastList, oids);
        }

        /// <summary>
        /// Writes the same bindings through every local IPv4 interface to each broadcast address
        /// and gathers all replies.
        /// </summary>
        public List<AsyncOidData> BroadcastSet(IEnumerable<string> broadcastList, List<OidData> oids)
        {
            var snmps = new List<SnmpManager>();
            var hostName = Dns.GetHostName();
            var ipList = Dns.GetHostAddresses(hostName).Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToList();
            Task.WaitAll(broadcastList.SelectMany(broadcast => ipList, (broadcast, ip) => Task.Run(() =>
            {
                // A private manager per task, with only the write community set.
                var mng = new SnmpManager { ReceiveTimeout = _config.Timeout };
                mng.SetWriteCommunity(_config.WriteCommunity);
                oids.ForEach(x =>
                {
                    mng.SetVariableBindings(x);
                });
                mng.SpecifyNicIpAddress = ip.ToString();
                // The same integer division of the timeout as in BroadcastGet.
                mng.BroadCastLoadSet(broadcast, _config.Timeout / 1000);
                // Guards the shared list against concurrent adds from the tasks.
                lock (snmps)
                {
                    snmps.Add(mng);
                }
            })).ToArray());
            var list = new List<AsyncOidData>();
            foreach (var mng in snmps)
            {
                // Replies are gathered and each manager is disposed only after every task has
                // finished.
                list.AddRange(mng.GetBroadCastAllValue());
                mng.Dispose();
            }

            return list;
        }

        #endregion "Broadcast"

    }
}

/*
 * Wraps a per-request SnmpManager to run SNMP gets, sets, subtree walks and broadcasts against
 * agents, and returns a status code paired with the decoded values. Most public gets and sets run
 * a retry loop. The loop picks SNMPv1 or SNMPv3 from the enabled flags in SnmpConfig and from the
 * static _priorityVersion, which remembers the last version that produced an answer. The request
 * itself is built by a private *Real method. It creates a manager, calls SnmpInit to copy the
 * config and the cached SNMPv3 engine data into it, sends, and decodes the reply through
 * CreateMibResult or CreateMibResultSync and OidDataToString. After a v3 exchange, the engine ID,
 * boots and time from the reply go into static fields, so the next manager in any instance starts
 * from them, and some report codes reset the saved engine ID. The broadcast methods skip this path
 * and run one manager per broadcast address and local IPv4 address in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Library.Network.Snmp
{
    /// <summary>
    /// Except for the broadcast methods, every public call returns a Tuple whose Item1 is a status
    /// code and whose Item2 holds the decoded OidData. ERROR_VALUE is the code the retry loops
    /// treat as no usable reply and try again on. Most other codes end a loop and are returned as
    /// they are.
    /// </summary>
    public class SnmpManagerWrapper : IDisposable
    {
        /// <summary>
        /// Holds the timeout, retry count, enabled versions, credentials and bulk settings. The get
        /// and set loops write SnmpVer into it before each attempt. That way SnmpInit, and the V3
        /// checks made after a reply, see the version being tried.
        /// </summary>
        private readonly SnmpConfig _config = new SnmpConfig();
        /// <summary>
        /// SNMPv3 engine data kept between requests. These fields are static, so every wrapper
        /// instance and every request shares one copy. GetSnmpV3EngineInfo fills them from a v3
        /// reply, and SetSnmpV3EngineInfo, called from SnmpInit, passes them to the next manager
        /// before it sends.
        /// </summary>
        private static readonly byte[] V3AuthEngineId = new byte[12];
        private static readonly byte[] V3ContextEngineId = new byte[12];
        private static int _v3AuthEngineBoots;
        private static int _v3AuthEngineTime;
        /// <summary>
        /// Source that EngineIdClear copies over V3AuthEngineId. Nothing in this class writes to
        /// it, so its contents stay as created.
        /// </summary>
        private static readonly byte[] V3AuthInitEngineId = new byte[12];
        /// <summary>
        /// Version that last produced an answer in a fallback loop, shared by all instances. When
        /// both v1 and v3 are enabled, it decides which one is tried first. Until some call
        /// succeeds, it holds the default int value.
        /// </summary>
        private static int _priorityVersion;

        public SnmpManagerWrapper()
        {
        }

        /// <summary>
        /// Applies the timeout and retry count to a fresh default config. retry becomes
        /// Retransmits, which the loops use as the number of rounds, so the default of 0 still
        /// gives one round.
        /// </summary>
        public SnmpManagerWrapper(int timeout, int retry = 0)
        {
            _config.Timeout = timeout;
            _config.Retransmits = retry;
        }

        /// <summary>
        /// Uses the given config object itself, not a copy, because SnmpConfig is a reference type
        /// here. The SnmpVer written by each attempt is therefore visible to the caller and to
        /// anything else holding that object.
        /// </summary>
        public SnmpManagerWrapper(SnmpConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose calls GC.SuppressFinalize.
        /// </summary>
        ~SnmpManagerWrapper()
        {
            Dispose(false);
        }

        #region Dispose Pattern

        /// <summary>
        /// Managers are created and disposed inside each request method, so the wrapper holds no
        /// manager between calls.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
        }

        #endregion

        /// <summary>
        /// Copies the current config into a new manager. It must run after SnmpVer has been set for
        /// the attempt, because that value picks the credential branch. It must also run before
        /// AsyncLoad or Load, which send the request.
        /// </summary>
        private void SnmpInit(SnmpManager mng)
        {
            mng.SnmpPort = _config.SnmpPort;
            mng.SetVer(_config.SnmpVer);
            // v1 and v2c use community strings only, and both communities are set whatever the
            // operation.
            if (_config.SnmpVer == SnmpConstants.Version.V1 || _config.SnmpVer == SnmpConstants.Version.V2C)
            {
                mng.SetWriteCommunity(_config.WriteCommunity);
                mng.SetReadCommunity(_config.ReadCommunity);
            }
            else if (_config.SnmpVer == SnmpConstants.Version.V3)
            {
                mng.SetV3AuthProto(_config.V3AuthProto);

                // v3 takes credentials in one of two forms chosen by KeyType: passwords, or binary
                // keys. In key mode the passwords are set to empty strings after the keys.
                if (_config.KeyType == SnmpConfig.SnmpV3KeyType.Password)
                {
                    mng.SetV3AuthPassword(_config.AuthenticationPassword);
                    mng.SetV3PrivacyPassword(_config.PrivacyPassword);
                }
                else
                {
                    mng.SetV3AuthKey(_config.AuthenticationBinaryKey);
                    mng.SetV3PrivacyKey(_config.PrivacyBinaryKey);
                    mng.SetV3AuthPassword(string.Empty);
                    mng.SetV3PrivacyPassword(string.Empty);
                }

                // User, context name and privacy protocol are set in both key modes.
                mng.SetV3UserName(_config.UserName);
                mng.SetV3ContextName(_config.ContextName);
                mng.SetV3PrivacyProto(_config.V3PrivacyProto);

                mng.SetV3GlobalDataMsgFlag(7); // authentication and encryption is necessary.
            }

            // Bulk parameters are set only for SNMPv2c and v3.
            if (_config.SnmpVer == SnmpConstants.Version.V2C || _config.SnmpVer == SnmpConstants.Version.V3)
            {
                mng.SetMaxRepetition(_config.MaxRepetitions);
                mng.SetNonRepeaters(_config.NonRepeaters);
            }

            // Runs for every version, not only v3, so each manager receives the shared engine ID,
            // context engine ID, boots and time. For a v3 request these are the values saved from
            // the agent's last handled reply, or the reset ID after EngineIdClear.
            SetSnmpV3EngineInfo(mng);
        }

        /// <summary>
        /// Copies the engine data of the reply just handled into the shared static fields. Callers
        /// run it only when _config.SnmpVer is V3 and only on paths that reach the end of a
        /// request. Early returns, such as a failed send or a not-in-time-window report, skip it,
        /// and v1 exchanges never change the cache.
        /// </summary>
        private static void GetSnmpV3EngineInfo(SnmpManager mng)
        {
            mng.GetRcvV3AuthEngineId(V3AuthEngineId);
            mng.GetRcvV3ContextEngineId(V3ContextEngineId);
            _v3AuthEngineBoots = mng.GetRcvV3AuthEngineBoots();
            _v3AuthEngineTime = mng.GetRcvV3AuthEngineTime();
        }

        /// <summary>
        /// Reverse of GetSnmpV3EngineInfo: passes the cached values into a manager that is about to
        /// send.
        /// </summary>
        private static void SetSnmpV3EngineInfo(SnmpManager mng)
        {
            mng.SetV3AuthEngineId(V3AuthEngineId);
            mng.SetV3ContextEngineId(V3ContextEngineId);
            mng.SetV3AuthEngineBoots(_v3AuthEngineBoots);
            mng.SetV3AuthEngineTime(_v3AuthEngineTime);
        }

        /// <summary>
        /// Resets only the auth engine ID, by copying V3AuthInitEngineId over it. The context
        /// engine ID, boots and time keep their last values. The loops call this after a
        /// not-in-time-window or authorization report. The next attempt then goes out with the
        /// reset ID, and a reply that reaches the end of a request can refill the cache.
        /// </summary>
        private void EngineIdClear()
        {
            Buffer.BlockCopy(V3AuthInitEngineId, 0, V3AuthEngineId, 0, V3AuthInitEngineId.Length);
        }

        /// <summary>
        /// Sends one request per OID instead of one request for all of them. It uses whatever
        /// SnmpVer the config holds at the time, with no version fallback and no retry rounds.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetOneByOne(string address, List<string> oids)
        {
            return await GetDataReal(address, oids);
        }

        /// <summary>
        /// One manager serves the whole list, and each OID yields one entry in input order. A
        /// not-in-time-window or authorization report stops the loop and returns the entries
        /// gathered so far. Item1 starts as OK and is overwritten by each received reply that is
        /// not OK, so the last such reply decides it. A failed send adds an ERROR_VALUE entry
        /// without changing Item1.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> GetDataReal(string address, IEnumerable<string> oidList)
        {
            var mibResult = new List<OidData>();
            var ret = (int)ReturnType.ERROR_STS_OK;
            using (var p = new SnmpManager())
            {
                p.IpAddress = address;

                foreach (var oid in oidList)
                {
                    // Bindings, async state and config are set again for every OID. The request
                    // carries only this OID, so CreateMibResult reads its answer at index 0.
                    p.VariableBindingsClear();
                    p.AsyncCallback = false;
                    p.SetWant2GetVariableBindings(oid);

                    SnmpInit(p);
                    p.AsyncListClear();
                    p.Async2SendInit(_config.Timeout);

                    // A non-OK result from AsyncLoad means nothing is awaited for this OID. An
                    // ERROR_VALUE entry keeps the output aligned with the input, and the loop
                    // moves on.
                    var iRet = await p.AsyncLoad(SnmpConstants.Operation.Get);
                    if (iRet != (int)ReturnType.ERROR_STS_OK)
                    {
                        mibResult.Add(new OidData { Oid = oid, Status = (int)ReturnType.ERROR_VALUE });
                        continue;
                    }

                    // The wait comes before decoding, because CreateMibResult reads whatever
                    // results the manager holds at that moment.
                    await p.async2_wait();
                    var mibResultTuple = CreateMibResult(0, oid, p);

                    // These two report codes end the whole list, and the engine data of this reply
                    // is not saved.
                    if (mibResultTuple.Item1 == (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME ||
                        mibResultTuple.Item1 == (int)ReturnType.REPORT_AUTHORIZATION_ERROR)
                    {
                        return new Tuple<int, List<OidData>>(mibResultTuple.Item1, mibResult);
                    }

                    if (mibResultTuple.Item1 != (int)ReturnType.ERROR_STS_OK)
                        ret = mibResultTuple.Item1;
                    // Item2 is added even when Item1 is not OK. For a report reply with a code
                    // other than the two above, it is null.
                    mibResult.Add(mibResultTuple.Item2);
                }

                // Saved once after the loop, from the last reply the manager handled.
                if (_config.SnmpVer == SnmpConstants.Version.V3)
                {
                    GetSnmpV3EngineInfo(p);
                }
            }
            return new Tuple<int, List<OidData>>(ret, mibResult);
        }

        /// <summary>
        /// Gets several OIDs in one request, with version fallback. Each round tries v1 and v3 in
        /// the order set by _priorityVersion when both are enabled, and otherwise in the fixed
        /// order v1 then v3. Rounds repeat while Retransmits is greater than the number of rounds
        /// done. Example: with Retransmits 2 and both versions failing with ERROR_VALUE, there are
        /// two rounds and four requests.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> Get(string address, List<string> oids)
        {
            var count = 0;
            // Returned when no attempt runs at all, as when neither version is enabled. The round
            // still counts, so the loop ends without sending anything.
            int ret = (int)ReturnType.EXCEPTION;

            var mibResult = new List<OidData>();

            do
            {
                if (_config.Snmpv1Enable && _config.Snmpv3Enable)
                {
                    // The version that answered last is tried first, so once one version has
                    // answered, later calls try it before the other.
                    if (_priorityVersion == SnmpConstants.Version.V3)
                    {
                        if (_config.Snmpv3Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V3;
                            var tuple = await GetDataOnePacketReal(address, oids);
                            // v3 results are handled in three ways. Not-in-time-window and
                            // authorization reports reset the engine ID and move on to the next
                            // version or round. Authentication, message format and engine ID
                            // reports end the call at once with null data, and no further version
                            // or round is tried. Any other code except ERROR_VALUE counts as an
                            // answer and makes v3 the preferred version.
                            switch (tuple.Item1)
                            {
                                case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                                case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                    {
                                        EngineIdClear();
                                    }
                                    break;
                                case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                                case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                                case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                    {
                                        return new Tuple<int, List<OidData>>(tuple.Item1, null);
                                    }
                                default:
                                    if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                    {
                                        _priorityVersion = SnmpConstants.Version.V3;
                                        return tuple;
                                    }
                                    break;
                            }
                            // Kept so that, if every attempt fails, the code of the last attempt
                            // is what the call returns.
                            ret = tuple.Item1;
                        }

                        // v1 has no report handling. Any code other than ERROR_VALUE, including
                        // error codes, counts as an answer and makes v1 preferred.
                        if (_config.Snmpv1Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V1;
                            var tuple = await GetDataOnePacketReal(address, oids);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                return tuple;
                            }
                            ret = tuple.Item1;
                        }
                        count++;
                    }
                    else
                    {
                        // The preference is not v3 here, so v1 goes first; the v3 handling below
                        // is the same as above.
                        if (_config.Snmpv1Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V1;
                            var tuple = await GetDataOnePacketReal(address, oids);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                return tuple;
                            }
                            ret = tuple.Item1;
                        }
                        if (_config.Snmpv3Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V3;
                            var tuple = await GetDataOnePacketReal(address, oids);
                            switch (tuple.Item1)
                            {
                                case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                                case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                    {
                                        EngineIdClear();
                                    }
                                    break;
                                case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                                case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                                case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                    {
                                        return new Tuple<int, List<OidData>>(tuple.Item1, null);
                                    }
                                default:
                                    if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                    {
                                        _priorityVersion = SnmpConstants.Version.V3;
                                        return tuple;
                                    }
                                    break;
                            }
                            ret = tuple.Item1;
                        }
                        count++;
                    }
                }
                else
                {
                    // Only one version, or none, is enabled, so at most one of these two blocks
                    // sends.
                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var tuple = await GetDataOnePacketReal(address, oids);
                        if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return tuple;
                        }
                        ret = tuple.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var tuple = await GetDataOnePacketReal(address, oids);
                        switch (tuple.Item1)
                        {
                            case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                            case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                {
                                    EngineIdClear();
                                }
                                break;
                            case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                            case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                            case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                {
                                    return new Tuple<int, List<OidData>>(tuple.Item1, null);
                                }
                            default:
                                if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return tuple;
                                }
                                break;
                        }
                        ret = tuple.Item1;
                    }
                    count++;
                }
            } while (_config.Retransmits > count);

            // Reached only after all rounds fail. ret holds the code of the last attempt, and the
            // list is the empty one created above.
            return new Tuple<int, List<OidData>>(ret, mibResult);
        }

        /// <summary>
        /// Same loop as Get for several OIDs, but with the version fixed by snmpVer: there is no
        /// fallback, and _priorityVersion is neither read nor changed. Report handling and the
        /// ERROR_VALUE retry match the v3 branch of Get, whatever version is given.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetEx(string address, List<string> oids, int snmpVer)
        {
            var count = 0;

            var mibresult = new List<OidData>();
            var ret = (int)ReturnType.EXCEPTION;

            do
            {
                _config.SnmpVer = snmpVer;
                var tuple = await GetDataOnePacketReal(address, oids);
                switch (tuple.Item1)
                {
                    case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                    case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                        {
                            EngineIdClear();
                        }
                        break;
                    case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                    case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                    case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                        {
                            return new Tuple<int, List<OidData>>(tuple.Item1, null);
                        }
                    default:
                        if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                        {
                            return tuple;
                        }
                        break;
                }

                count++;
                ret = tuple.Item1;
            } while (_config.Retransmits > count);

            // After the last round, the list returned is the empty one created here, not null as
            // in the single-OID GetEx.
            return new Tuple<int, List<OidData>>(ret, mibresult);
        }

        /// <summary>
        /// Sends all OIDs as bindings of a single get and reads the reply binding by binding,
        /// pairing the Nth input OID with the Nth binding of the reply. A failed send returns its
        /// code with an empty list.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> GetDataOnePacketReal(string address, List<string> oids)
        {
            var mibResult = new List<OidData>();

            using (var p = new SnmpManager())
            {
                p.Async2SendInit(_config.Timeout);
                p.VariableBindingsClear();
                p.AsyncCallback = false;
                p.IpAddress = address;
                // Bindings are added in list order, and the index pairing below depends on that
                // order.
                oids.ForEach(x => { p.SetWant2GetVariableBindings(x); });

                SnmpInit(p);
                // The operation is always a plain get here, unlike the single-OID path, which
                // takes its operation from getType.
                var ret = await p.AsyncLoad(SnmpConstants.Operation.Get);
                if (ret != (int)ReturnType.ERROR_STS_OK)
                {
                    return new Tuple<int, List<OidData>>(ret, mibResult);
                }

                await p.async2_wait();
                // Select with an index gives each OID its position, which is passed to
                // CreateMibResult as the binding index to read.
                foreach (var m in oids.Select((value, index) => new { value, index }))
                {
                    var mibResultTuple = CreateMibResult(m.index, m.value, p);

                    // Stops at the first of these two reports and returns what was decoded before
                    // it, without saving engine data. The caller's loop then sees the code and
                    // resets the engine ID.
                    if (mibResultTuple.Item1 == (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME ||
                        mibResultTuple.Item1 == (int)ReturnType.REPORT_AUTHORIZATION_ERROR)
                    {
                        return new Tuple<int, List<OidData>>(mibResultTuple.Item1, mibResult);
                    }

                    // ret ends as OK only when no binding reported a problem; otherwise it is the
                    // code of the last binding that did.
                    if (mibResultTuple.Item1 != (int)ReturnType.ERROR_STS_OK)
                        ret = mibResultTuple.Item1;
                    mibResult.Add(mibResultTuple.Item2);
                }

                if (_config.SnmpVer == SnmpConstants.Version.V3)
                {
                    GetSnmpV3EngineInfo(p);
                }

                return new Tuple<int, List<OidData>>(ret, mibResult);
            }
        }

        /// <summary>
        /// Single-OID get with the same version fallback and round rules as the list overload.
        /// getType is passed through to GetDataReal as the operation code, and GetTreeData calls
        /// this method with 1. When an answer arrives, only the first decoded entry is returned.
        /// </summary>
        public async Task<Tuple<int, OidData>> Get(string address, string oid, int getType = 0)
        {
            var count = 0;
            int ret = (int)ReturnType.EXCEPTION;
            do
            {
                if (_config.Snmpv1Enable && _config.Snmpv3Enable)
                {
                    if (_priorityVersion == SnmpConstants.Version.V3)
                    {
                        if (_config.Snmpv3Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V3;
                            var tuple = await GetDataReal(address, oid, getType);
                            switch (tuple.Item1)
                            {
                                case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                                case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                    {
                                        EngineIdClear();
                                    }
                                    break;
                                case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                                case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                                case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                    {
                                        return new Tuple<int, OidData>(tuple.Item1, null);
                                    }
                                default:
                                    if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                    {
                                        _priorityVersion = SnmpConstants.Version.V3;
                                        // Item2 is null when CreateMibResult met a report, so ?[0]
                                        // yields null instead of throwing, and the status code
                                        // still goes back.
                                        return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                                    }
                                    break;
                            }
                            ret = tuple.Item1;
                        }

                        if (_config.Snmpv1Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V1;
                            var tuple = await GetDataReal(address, oid, getType);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                            }
                            ret = tuple.Item1;
                        }

                        count++;
                    }
                    else
                    {
                        if (_config.Snmpv1Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V1;
                            var tuple = await GetDataReal(address, oid, getType);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                            }
                            ret = tuple.Item1;
                        }
                        if (_config.Snmpv3Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V3;
                            var tuple = await GetDataReal(address, oid, getType);
                            switch (tuple.Item1)
                            {
                                case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                                case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                    {
                                        EngineIdClear();
                                    }
                                    break;
                                case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                                case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                                case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                    {
                                        return new Tuple<int, OidData>(tuple.Item1, null);
                                    }
                                default:
                                    if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                    {
                                        _priorityVersion = SnmpConstants.Version.V3;
                                        return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                                    }
                                    break;
                            }
                            ret = tuple.Item1;
                        }
                        count++;
                    }
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var tuple = await GetDataReal(address, oid, getType);
                        if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                        }
                        ret = tuple.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var tuple = await GetDataReal(address, oid, getType);
                        switch (tuple.Item1)
                        {
                            case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                            case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                {
                                    EngineIdClear();
                                }
                                break;
                            case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                            case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                            case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                {
                                    return new Tuple<int, OidData>(tuple.Item1, null);
                                }
                            default:
                                if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                                }
                                break;
                        }
                        ret = tuple.Item1;
                    }
                    count++;
                }
            } while (_config.Retransmits > count);

            // The single-OID variants return the first entry of the list from GetDataReal, or null
            // when it gave no list or every round failed.
            return new Tuple<int, OidData>(ret, null);
        }

        /// <summary>
        /// Single-OID get with a fixed version that returns the whole decoded list, not just its
        /// first entry. SnmpVer is set once before the loop. Each round calls GetDataReal and
        /// reacts to reports as the v3 branch of Get does.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetEx(string address, string oid, int getType, int snmpVer)
        {
            var count = 0;
            _config.SnmpVer = snmpVer;

            int ret;
            do
            {
                var tuple = await GetDataReal(address, oid, getType);
                switch (tuple.Item1)
                {
                    case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                    case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                        {
                            EngineIdClear();
                        }
                        break;
                    case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                    case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                    case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                        {
                            return new Tuple<int, List<OidData>>(tuple.Item1, null);
                        }
                    default:
                        if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                        {
                            return tuple;
                        }
                        break;
                }

                count++;
                ret = tuple.Item1;
            } while (_config.Retransmits > count);

            // Every round failed, so the call returns the last code with no data.
            return new Tuple<int, List<OidData>>(ret, null);
        }

        /// <summary>
        /// Sends one request for one OID. getType is passed to AsyncLoad as the operation, so the
        /// same method serves a plain get and the walk step used by GetTreeData. The reply is
        /// decoded by the list form of CreateMibResult, which returns every binding the agent sent.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> GetDataReal(string address, string oid, int getType = 0)
        {
            using (var p = new SnmpManager())
            {
                p.Async2SendInit(_config.Timeout);
                p.VariableBindingsClear();
                p.AsyncCallback = false;
                p.IpAddress = address;
                p.SetWant2GetVariableBindings(oid);
                SnmpInit(p);
                var iRet = await p.AsyncLoad(getType);
                if (iRet != (int)ReturnType.ERROR_STS_OK)
                {
                    // On a send failure the code comes back with null data. Only ERROR_VALUE makes
                    // the callers' loops try again; other send codes are returned as answers.
                    return new Tuple<int, List<OidData>>(iRet, null);
                }

                await p.async2_wait();
                var mibResultTuple = CreateMibResult(p, oid);
                if (mibResultTuple == null)
                {
                    return new Tuple<int, List<OidData>>((int)ReturnType.ERROR_VALUE, null);
                }

                // Engine data is saved even when the decoded code reports a problem or a report,
                // as long as the request got this far.
                if (_config.SnmpVer == SnmpConstants.Version.V3)
                {
                    GetSnmpV3EngineInfo(p);
                }
                return new Tuple<int, List<OidData>>(mibResultTuple.Item1, mibResultTuple.Item2);
            }
        }

        /// <summary>
        /// Turns the OID of a report binding into an SnmpErrors code, by exact string match against
        /// the five OIDs listed. An OID outside that set gives InternalError and leaves the manager
        /// as it is. A known OID first calls SetV3AuthData on the manager.
        /// </summary>
        private static int CheckReport(SnmpManager p, string oid)
        {
            var snmpV3Error = new Dictionary<string, int>
            {
                { Snmpv3Constants.UsmStatsNotInTimeWindows, SnmpErrors.UsmStatsNotInTimeWindows },
                { Snmpv3Constants.UsmStatsUnknownEngineIDs, SnmpErrors.UsmStatsUnknownEngineIDs },
                { Snmpv3Constants.UsmStatsUnknownUserNames, SnmpErrors.UsmStatsUnknownUserNames },
                { Snmpv3Constants.UsmStatsUnsupportedSecLevels, SnmpErrors.UsmStatsUnsupportedSecLevels },
                { Snmpv3Constants.UsmStatsWrongDigests, SnmpErrors.UsmStatsWrongDigests },
            };

            // FirstOrDefault over key-value pairs yields a pair with a null Key when nothing
            // matches, and the null check tests for that.
            var error = snmpV3Error.FirstOrDefault(x => x.Key == oid);
            if (error.Key == null)
                return SnmpErrors.InternalError;

            p.SetV3AuthData();
            return error.Value;
        }

        /// <summary>
        /// Decodes the reply held by the manager into a list. GetAsyncValue reads entry 0 of the
        /// async results. A non-zero return becomes ERROR_VALUE with one entry for the requested
        /// OID, and a non-OK error status becomes that status with one entry. Otherwise every
        /// binding is decoded in order.
        /// </summary>
        private static Tuple<int, List<OidData>> CreateMibResult(SnmpManager p, string oid)
        {
            var ret = (int)ReturnType.ERROR_STS_OK;
            var oidList = new List<OidData>();
            var asyncData = new AsyncOidData();

            //Get Async Value
            var iRet = p.GetAsyncValue(0, ref asyncData);
            if (iRet == 0)
            {
                if (asyncData.ErrSts == (int)ReturnType.ERROR_STS_OK)
                {
                    var i = 0;
                    var data = asyncData.GetValue(i);
                    while (data != null)
                    {
                        // The check sits inside the loop but fires on the first binding, so a
                        // report is judged by the OID of its first binding, and the list is null.
                        if (p.GetRcvOperation() == SnmpConstants.Operation.Report)
                        {
                            return new Tuple<int, List<OidData>>(CheckReport(p, data.Oid), null);
                        }

                        data = OidDataToString(data);
                        if (data.Status == (int)ReturnType.NO_SUCH_INSTANCE ||
                            data.Status == (int)ReturnType.NO_SUCH_OBJECT ||
                            data.Status == (int)ReturnType.END_OF_MIB_VIEW ||
                            data.Status == (int)ValueType.ERROR)
                        {
                            // For no-such-instance, no-such-object, end-of-MIB-view or the error
                            // marker, ret takes the binding's Syntax value, not its Status. The
                            // binding is still added, and the last such binding decides ret.
                            ret = data.Syntax;
                        }

                        oidList.Add(data);
                        i++;
                        // Bindings are read by rising index until GetValue returns null, so a
                        // reply with no bindings yields an empty list with OK.
                        data = asyncData.GetValue(i);
                    }
                }
                else
                {
                    // A non-OK error status in the reply gives one entry for the requested OID,
                    // and that status becomes the code.
                    var data = new OidData { Oid = oid, Status = asyncData.ErrSts };
                    oidList.Add(data);
                    ret = asyncData.ErrSts;
                }
            }
            else
            {
                // A failed read of the async results becomes ERROR_VALUE, which the retry loops
                // treat as no reply.
                var data = new OidData { Oid = oid, Status = (int)ReturnType.ERROR_VALUE };
                ret = (int)ReturnType.ERROR_VALUE;
                oidList.Add(data);
            }

            return new Tuple<int, List<OidData>>(ret, oidList);
        }

        /// <summary>
        /// Blocking twin of the single-OID Get. It has the same fallback, preference update and
        /// report handling, but each attempt runs GetDataRealSync on the calling thread.
        /// </summary>
        public Tuple<int, OidData> GetSync(string address, string oid, int getType = 0)
        {
            var count = 0;
            var ret = (int)ReturnType.EXCEPTION;
            do
            {
                if (_config.Snmpv1Enable && _config.Snmpv3Enable)
                {
                    if (_priorityVersion == SnmpConstants.Version.V3)
                    {
                        if (_config.Snmpv3Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V3;
                            var tuple = GetDataRealSync(address, oid, getType);
                            switch (tuple.Item1)
                            {
                                case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                                case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                    {
                                        EngineIdClear();
                                    }
                                    break;
                                case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                                case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                                case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                    {
                                        return new Tuple<int, OidData>(tuple.Item1, null);
                                    }
                                default:
                                    if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                    {
                                        _priorityVersion = SnmpConstants.Version.V3;
                                        return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                                    }
                                    break;
                            }
                            ret = tuple.Item1;
                        }

                        if (_config.Snmpv1Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V1;
                            var tuple = GetDataRealSync(address, oid, getType);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                            }
                            ret = tuple.Item1;
                        }

                        count++;
                    }
                    else
                    {
                        if (_config.Snmpv1Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V1;
                            var tuple = GetDataRealSync(address, oid, getType);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                            }
                            ret = tuple.Item1;
                        }
                        if (_config.Snmpv3Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V3;
                            var tuple = GetDataRealSync(address, oid, getType);
                            switch (tuple.Item1)
                            {
                                case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                                case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                    {
                                        EngineIdClear();
                                    }
                                    break;
                                case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                                case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                                case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                    {
                                        return new Tuple<int, OidData>(tuple.Item1, null);
                                    }
                                default:
                                    if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                    {
                                        _priorityVersion = SnmpConstants.Version.V3;
                                        return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                                    }
                                    break;
                            }
                            ret = tuple.Item1;
                        }
                        count++;
                    }
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var tuple = GetDataRealSync(address, oid, getType);
                        if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                        }
                        ret = tuple.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var tuple = GetDataRealSync(address, oid, getType);
                        switch (tuple.Item1)
                        {
                            case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                            case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                {
                                    EngineIdClear();
                                }
                                break;
                            case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                            case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                            case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                {
                                    return new Tuple<int, OidData>(tuple.Item1, null);
                                }
                            default:
                                if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                                }
                                break;
                        }
                        ret = tuple.Item1;
                    }
                    count++;
                }
            } while (_config.Retransmits > count);
            return new Tuple<int, OidData>(ret, null);
        }

        /// <summary>
        /// Blocking twin of the single-OID GetEx, with the version fixed for every round.
        /// </summary>
        public Tuple<int, List<OidData>> GetExSync(string address, string oid, int getType, int snmpVer)
        {
            var count = 0;
            _config.SnmpVer = snmpVer;

            int ret;
            do
            {
                var tuple = GetDataRealSync(address, oid, getType);
                switch (tuple.Item1)
                {
                    case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                    case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                        {
                            EngineIdClear();
                        }
                        break;
                    case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                    case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                    case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                        {
                            return new Tuple<int, List<OidData>>(tuple.Item1, null);
                        }
                    default:
                        if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                        {
                            return tuple;
                        }
                        break;
                }

                count++;
                ret = tuple.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, List<OidData>>(ret, null);
        }

        /// <summary>
        /// Blocking path: it uses ReceiveTimeout and Load instead of the async send setup, and it reads
        /// the reply through CreateMibResultSync.
        /// </summary>
        private Tuple<int, List<OidData>> GetDataRealSync(string address, string oid, int getType = 0)
        {
            using (var p = new SnmpManager())
            {
                // The blocking path sets ReceiveTimeout from the config instead of passing the
                // timeout to Async2SendInit, and it does not touch AsyncCallback.
                p.ReceiveTimeout = _config.Timeout;
                p.VariableBindingsClear();
                p.IpAddress = address;
                p.SetWant2GetVariableBindings(oid);
                SnmpInit(p);
                // No separate wait follows Load, so the reply is read directly from the manager.
                var iRet = p.Load(getType);
                if (iRet != (int)ReturnType.ERROR_STS_OK)
                {
                    return new Tuple<int, List<OidData>>(iRet, null);
                }

                // No null check follows, because CreateMibResultSync always returns a tuple.
                var mibResultTuple = CreateMibResultSync(p, oid);
                if (_config.SnmpVer == SnmpConstants.Version.V3)
                {
                    GetSnmpV3EngineInfo(p);
                }
                return new Tuple<int, List<OidData>>(mibResultTuple.Item1, mibResultTuple.Item2);
            }
        }

        /// <summary>
        /// Fills StringValue and HexValue of a received binding according to its Syntax, sets its
        /// Status in most cases, and returns the same object it was given. HexValue is filled only
        /// for octet strings; every other type leaves it empty.
        /// </summary>
        private static OidData OidDataToString(OidData data)
        {
            string s = string.Empty;
            string h = string.Empty;

            switch (data.Syntax)
            {
                case SnmpConstants.Syntax.Boolean:
                case SnmpConstants.Syntax.Integer:
                case SnmpConstants.Syntax.Counter:
                case SnmpConstants.Syntax.Gauge:
                case SnmpConstants.Syntax.Counter64:
                    {
                        // All integer-like types render their IntValue in decimal.
                        s = data.IntValue.ToString();
                        data.Status = (int)ReturnType.ERROR_STS_OK;
                    }
                    break;
                case SnmpConstants.Syntax.OctetString:
                    {
                        // The hex form has the separators removed, so bytes 0x0A and 0x1B give
                        // "0A1B". The text form is taken as received.
                        h = BitConverter.ToString(data.OstringByte).Replace("-", string.Empty);
                        s = data.Ostring;
                        data.Status = (int)ReturnType.ERROR_STS_OK;
                    }
                    break;
                case SnmpConstants.Syntax.IpAddress:
                    {
                        // The bytes are joined as decimal numbers with dots only when Size equals
                        // the IP address size; otherwise the received string is used. Ostring is
                        // overwritten with the result, so both fields agree.
                        s = data.Size == SnmpConst.SNMP_SIZE_SYNTAX_IPADDR ? string.Join(".", data.OstringByte) : data.Ostring;
                        data.Ostring = s;
                        data.Status = (int)ReturnType.ERROR_STS_OK;
                    }
                    break;
                case SnmpConstants.Syntax.Timeticks:
                    {
                        // Timeticks are hundredths of a second. They are split into days
                        // (8640000), hours (360000), minutes (6000) and seconds (100), and the
                        // leftover hundredths are dropped. Example: 366150 gives 0 days, 1 hour
                        // with 6150 left, 1 minute with 150 left, and 1 second, printed as "0 days
                        // 1h:1m:1s.".
                        var timeticks = (uint)data.IntValue;
                        var day = (timeticks / 8640000);
                        var hour = (timeticks % 8640000) / 360000;
                        var minute = ((timeticks % 8640000) % 360000) / 6000;
                        var second = (((timeticks % 8640000) % 360000) % 6000) / 100;
                        s = day + " days " + hour + "h:" + minute + "m:" + second + "s.";
                    }
                    break;
                // The three exception types and the error marker only set Status and leave
                // StringValue empty. The result builders then report them as non-OK codes.
                case SnmpConstants.NoSuchObject:
                    {
                        data.Status = (int)ReturnType.NO_SUCH_OBJECT;
                    }
                    break;
                case SnmpConstants.NoSuchInstance:
                    {
                        data.Status = (int)ReturnType.NO_SUCH_INSTANCE;
                    }
                    break;
                case SnmpConstants.EndofMibView:
                    {
                        data.Status = (int)ReturnType.END_OF_MIB_VIEW;
                    }
                    break;
                case (int)ValueType.ERROR:
                    {
                        data.Status = (int)ValueType.ERROR;
                    }
                    break;
                // Any other syntax is shown as its received string and counted as OK.
                default:
                    s = data.Ostring;
                    data.Status = (int)ReturnType.ERROR_STS_OK;
                    break;
            }
            // Both strings are written on every path, so values left from an earlier decode are
            // replaced.
            data.StringValue = s;
            data.HexValue = h;
            return data;
        }

        /// <summary>
        /// Synchronous counterpart of the list CreateMibResult. It reads the error status and
        /// bindings straight from the manager after Load, with the same report check, status
        /// mapping and rule that ret takes the binding's Syntax value.
        /// </summary>
        private static Tuple<int, List<OidData>> CreateMibResultSync(SnmpManager p, string oid)
        {
            var ret = (int)ReturnType.ERROR_STS_OK;
            var oidList = new List<OidData>();
            if (p.GetErrorStatus() == (int)ReturnType.ERROR_STS_OK)
            {
                var i = 0;
                var data = p.GetValue(i);
                while (data != null)
                {
                    if (p.GetRcvOperation() == SnmpConstants.Operation.Report)
                    {
                        return new Tuple<int, List<OidData>>(CheckReport(p, data.Oid), null);
                    }

                    data = OidDataToString(data);
                    if (data.Status == (int)ReturnType.NO_SUCH_INSTANCE ||
                        data.Status == (int)ReturnType.NO_SUCH_OBJECT ||
                        data.Status == (int)ReturnType.END_OF_MIB_VIEW ||
                        data.Status == (int)ValueType.ERROR)
                    {
                        ret = data.Syntax;
                    }

                    oidList.Add(data);
                    i++;
                    data = p.GetValue(i);
                }
            }
            else
            {
                // A non-OK error status gives one entry for the requested OID carrying that
                // status, and the same status is returned as the code.
                var data = new OidData { Oid = oid, Status = p.GetErrorStatus() };
                oidList.Add(data);
                ret = p.GetErrorStatus();
            }

            return new Tuple<int, List<OidData>>(ret, oidList);
        }

        /// <summary>
        /// Decodes only the binding at position id of the reply. Callers use it both for several
        /// OIDs sent in one request and for one OID per request. A missing binding, a failed read
        /// or a non-OK error status each give an entry for the requested OID with that code. A
        /// report reply returns the CheckReport code with null data.
        /// </summary>
        private static Tuple<int, OidData> CreateMibResult(int id, string oid, SnmpManager p, int getType = 0)
        {
            var ret = (int)ReturnType.ERROR_STS_OK;
            var data = new OidData { Oid = oid };
            var asyncData = new AsyncOidData();

            //Get Async Value
            var iRet = p.GetAsyncValue(0, ref asyncData);
            if (iRet == 0)
            {
                if (asyncData.ErrSts == (int)ReturnType.ERROR_STS_OK)
                {
                    var ri = asyncData.GetValue(id);
                    if (ri != null)
                    {
                        if (p.GetRcvOperation() == SnmpConstants.Operation.Report)
                        {
                            return new Tuple<int, OidData>(CheckReport(p, ri.Oid), null);
                        }

                        if (getType == 1)
                        {
                            data.Oid = ri.Oid;
                        }

                        data.Syntax = ri.Syntax;

                        // OidDataToString returns the object it receives, so from here data is the
                        // received binding itself and carries the agent's OID and syntax.
                        data = OidDataToString(ri);
                        // Same exception check as the list decoder: ret takes the binding's Syntax
                        // value.
                        if (ri.Status == (int)ReturnType.NO_SUCH_INSTANCE ||
                            ri.Status == (int)ReturnType.NO_SUCH_OBJECT ||
                            ri.Status == (int)ReturnType.END_OF_MIB_VIEW ||
                            ri.Status == (int)ValueType.ERROR)
                        {
                            ret = ri.Syntax;
                        }
                    }
                    else
                    {
                        ret = (int)ReturnType.ERROR_VALUE;
                        data.Status = (int)ReturnType.ERROR_VALUE;
                    }
                }
                else
                {
                    data.Status = asyncData.ErrSts;
                    ret = asyncData.ErrSts;
                }
            }
            else
            {
                ret = (int)ReturnType.ERROR_VALUE;
                data.Status = (int)ReturnType.ERROR_VALUE;
            }

            return new Tuple<int, OidData>(ret, data);
        }

        /// <summary>
        /// Sets one value with the same version fallback and round rules as the get methods. It
        /// wraps the value in a one-item list for SetDataReal and returns the first decoded entry.
        /// </summary>
        public async Task<Tuple<int, OidData>> Set(string address, OidData oid)
        {
            var count = 0;
            int ret = (int)ReturnType.EXCEPTION;
            var oids = new List<OidData>
            {
                oid
            };
            do
            {
                if (_config.Snmpv1Enable && _config.Snmpv3Enable)
                {
                    if (_priorityVersion == SnmpConstants.Version.V3)
                    {
                        if (_config.Snmpv3Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V3;
                            var tuple = await SetDataReal(address, oids);
                            switch (tuple.Item1)
                            {
                                case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                                case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                    {
                                        EngineIdClear();
                                    }
                                    break;
                                case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                                case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                                case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                    {
                                        return new Tuple<int, OidData>(tuple.Item1, null);
                                    }
                                default:
                                    if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                    {
                                        _priorityVersion = SnmpConstants.Version.V3;
                                        return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                                    }
                                    break;
                            }
                            ret = tuple.Item1;
                        }
                        if (_config.Snmpv1Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V1;
                            var tuple = await SetDataReal(address, oids);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                            }
                            ret = tuple.Item1;
                        }
                        count++;
                    }
                    else
                    {
                        if (_config.Snmpv1Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V1;
                            var tuple = await SetDataReal(address, oids);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                            }
                            ret = tuple.Item1;
                        }
                        if (_config.Snmpv3Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V3;
                            var tuple = await SetDataReal(address, oids);
                            switch (tuple.Item1)
                            {
                                case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                                case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                    {
                                        EngineIdClear();
                                    }
                                    break;
                                case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                                case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                                case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                    {
                                        return new Tuple<int, OidData>(tuple.Item1, null);
                                    }
                                default:
                                    if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                    {
                                        _priorityVersion = SnmpConstants.Version.V3;
                                        return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                                    }
                                    break;
                            }
                            ret = tuple.Item1;
                        }
                        count++;
                    }
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var tuple = await SetDataReal(address, oids);
                        if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                        }
                        ret = tuple.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var tuple = await SetDataReal(address, oids);
                        switch (tuple.Item1)
                        {
                            case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                            case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                {
                                    EngineIdClear();
                                }
                                break;
                            case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                            case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                            case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                {
                                    return new Tuple<int, OidData>(tuple.Item1, null);
                                }
                            default:
                                if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                                }
                                break;
                        }
                        ret = tuple.Item1;
                    }
                    count++;
                }
            } while (_config.Retransmits > count);

            return new Tuple<int, OidData>(ret, null);
        }

        /// <summary>
        /// Single-value set with the version fixed by snmpVer; _priorityVersion is neither read nor
        /// changed.
        /// </summary>
        public async Task<Tuple<int, OidData>> SetEx(string address, OidData oid, int snmpVer)
        {
            var count = 0;
            var oids = new List<OidData>
            {
                oid
            };

            int ret;
            do
            {
                _config.SnmpVer = snmpVer;
                var tuple = await SetDataReal(address, oids);
                switch (tuple.Item1)
                {
                    case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                    case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                        {
                            EngineIdClear();
                        }
                        break;
                    case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                    case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                    case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                        {
                            return new Tuple<int, OidData>(tuple.Item1, null);
                        }
                    default:
                        if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                        {
                            return new Tuple<int, OidData>(tuple.Item1, tuple.Item2?[0]);
                        }
                        break;
                }

                count++;
                ret = tuple.Item1;
            } while (_config.Retransmits > count);

            return new Tuple<int, OidData>(ret, null);
        }

        /// <summary>
        /// Sets several values in one request, with the fallback rules of Get. When an answer
        /// arrives, the whole decoded list is returned.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> Set(string address, List<OidData> oids)
        {
            var count = 0;
            int ret = (int)ReturnType.EXCEPTION;
            do
            {
                if (_config.Snmpv1Enable && _config.Snmpv3Enable)
                {
                    if (_priorityVersion == SnmpConstants.Version.V3)
                    {
                        if (_config.Snmpv3Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V3;
                            var tuple = await SetDataReal(address, oids);
                            switch (tuple.Item1)
                            {
                                case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                                case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                    {
                                        EngineIdClear();
                                    }
                                    break;
                                case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                                case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                                case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                    {
                                        return new Tuple<int, List<OidData>>(tuple.Item1, null);
                                    }
                                default:
                                    if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                    {
                                        _priorityVersion = SnmpConstants.Version.V3;
                                        return tuple;
                                    }
                                    break;
                            }
                            ret = tuple.Item1;
                        }
                        if (_config.Snmpv1Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V1;
                            var tuple = await SetDataReal(address, oids);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                return tuple;
                            }
                            ret = tuple.Item1;
                        }
                        count++;
                    }
                    else
                    {
                        if (_config.Snmpv1Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V1;
                            var tuple = await SetDataReal(address, oids);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                return tuple;
                            }
                            ret = tuple.Item1;
                        }
                        if (_config.Snmpv3Enable)
                        {
                            _config.SnmpVer = SnmpConstants.Version.V3;
                            var tuple = await SetDataReal(address, oids);
                            switch (tuple.Item1)
                            {
                                case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                                case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                    {
                                        EngineIdClear();
                                    }
                                    break;
                                case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                                case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                                case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                    {
                                        return new Tuple<int, List<OidData>>(tuple.Item1, null);
                                    }
                                default:
                                    if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                    {
                                        _priorityVersion = SnmpConstants.Version.V3;
                                        return tuple;
                                    }
                                    break;
                            }
                            ret = tuple.Item1;
                        }
                        count++;
                    }
                }
                else
                {
                    if (_config.Snmpv1Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V1;
                        var tuple = await SetDataReal(address, oids);
                        if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                        {
                            _priorityVersion = SnmpConstants.Version.V1;
                            return tuple;
                        }
                        ret = tuple.Item1;
                    }

                    if (_config.Snmpv3Enable)
                    {
                        _config.SnmpVer = SnmpConstants.Version.V3;
                        var tuple = await SetDataReal(address, oids);
                        switch (tuple.Item1)
                        {
                            case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                            case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                                {
                                    EngineIdClear();
                                }
                                break;
                            case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                            case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                            case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                                {
                                    return new Tuple<int, List<OidData>>(tuple.Item1, null);
                                }
                            default:
                                if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    return tuple;
                                }
                                break;
                        }
                        ret = tuple.Item1;
                    }
                    count++;
                }
            } while (_config.Retransmits > count);

            return new Tuple<int, List<OidData>>(ret, null);
        }

        /// <summary>
        /// Sets several values in one request with a fixed version and no fallback.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> SetEx(string address, List<OidData> oids, int snmpVer)
        {
            var count = 0;

            int ret;
            do
            {
                _config.SnmpVer = snmpVer;
                var tuple = await SetDataReal(address, oids);
                switch (tuple.Item1)
                {
                    case (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME:
                    case (int)ReturnType.REPORT_AUTHORIZATION_ERROR:
                        {
                            EngineIdClear();
                        }
                        break;
                    case (int)ReturnType.REPORT_AUTHENTICATION_ERROR:
                    case (int)ReturnType.REPORT_MESSAGE_FORMAT_ERROR:
                    case (int)ReturnType.REPORT_ENGINE_ID_ERROR:
                        {
                            return new Tuple<int, List<OidData>>(tuple.Item1, null);
                        }
                    default:
                        if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                        {
                            return tuple;
                        }
                        break;
                }

                count++;
                ret = tuple.Item1;
            } while (_config.Retransmits > count);
            return new Tuple<int, List<OidData>>(ret, null);
        }

        /// <summary>
        /// Builds one set request that carries every value in the list. Unlike the get paths,
        /// SnmpInit runs before the bindings are added. The reply is decoded by the list
        /// CreateMibResult, so every binding the agent returns is decoded.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> SetDataReal(string address, List<OidData> oids)
        {
            using (var p = new SnmpManager())
            {
                p.Async2SendInit(_config.Timeout);
                p.IpAddress = address;
                p.VariableBindingsClear();
                p.AsyncCallback = false;
                SnmpInit(p);
                oids.ForEach(x => { p.SetVariableBindings(x); });
                var ret = await p.AsyncLoad(SnmpConstants.Operation.Set);

                if (ret != (int)ReturnType.ERROR_STS_OK)
                {
                    return new Tuple<int, List<OidData>>(ret, null);
                }

                await p.async2_wait();
                // oids must not be empty, because oids[0].Oid is read here. It labels the single
                // entry created when the reply cannot be read or carries a non-OK status.
                var mibResultTuple = CreateMibResult(p, oids[0].Oid);
                // These two reports return null data and skip saving engine data, so the caller's
                // loop can reset the engine ID and try again.
                if (mibResultTuple.Item1 == (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME ||
                    mibResultTuple.Item1 == (int)ReturnType.REPORT_AUTHORIZATION_ERROR)
                {
                    return new Tuple<int, List<OidData>>(mibResultTuple.Item1, null);
                }
                if (mibResultTuple.Item1 != (int)ReturnType.ERROR_STS_OK)
                    ret = mibResultTuple.Item1;

                if (_config.SnmpVer == SnmpConstants.Version.V3)
                {
                    GetSnmpV3EngineInfo(p);
                }
                return new Tuple<int, List<OidData>>(ret, mibResultTuple.Item2);
            }
        }

        /// <summary>
        /// Sends one set per value using the current SnmpVer, with no fallback and no rounds.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> SetOneByOne(string address, List<OidData> oids)
        {
            return await SetDataRealOneByOne(address, oids);
        }

        /// <summary>
        /// Sends one set per value over one manager, which is set up again for each value as in the
        /// one-by-one get.
        /// </summary>
        private async Task<Tuple<int, List<OidData>>> SetDataRealOneByOne(string address, List<OidData> oids)
        {
            var mibResult = new List<OidData>();
            var ret = (int)ReturnType.ERROR_STS_OK;
            using (var p = new SnmpManager())
            {
                p.IpAddress = address;

                // Each value yields one entry in input order, unless a not-in-time-window or
                // authorization report stops the loop early and returns the entries so far.
                foreach (var oid in oids)
                {
                    p.VariableBindingsClear();
                    p.AsyncCallback = false;
                    p.SetVariableBindings(oid);
                    SnmpInit(p);
                    p.AsyncListClear();
                    p.Async2SendInit(_config.Timeout);
                    // A failed send gets an ERROR_VALUE entry but leaves ret unchanged, so ret
                    // reflects only replies that were received.
                    var iRet = await p.AsyncLoad(SnmpConstants.Operation.Set);
                    if (iRet != (int)ReturnType.ERROR_STS_OK)
                    {
                        mibResult.Add(new OidData { Oid = oid.Oid, Status = (int)ReturnType.ERROR_VALUE });
                        continue;
                    }

                    await p.async2_wait();
                    // Each request carries one binding, so the reply is read at index 0.
                    var mibResultTuple = CreateMibResult(0, oid.Oid, p);

                    if (mibResultTuple.Item1 == (int)ReturnType.REPORT_MESSAGE_NOT_IN_WINDOW_TIME ||
                        mibResultTuple.Item1 == (int)ReturnType.REPORT_AUTHORIZATION_ERROR)
                    {
                        return new Tuple<int, List<OidData>>(mibResultTuple.Item1, mibResult);
                    }
                    if (mibResultTuple.Item1 != (int)ReturnType.ERROR_STS_OK)
                        ret = mibResultTuple.Item1;
                    mibResult.Add(mibResultTuple.Item2);
                }

                // Engine data is saved once, after the last value.
                if (_config.SnmpVer == SnmpConstants.Version.V3)
                {
                    GetSnmpV3EngineInfo(p);
                }
                return new Tuple<int, List<OidData>>(ret, mibResult);
            }
        }

        /// <summary>
        /// Walks the subtree under startOid one step at a time. Each step asks for the OID after
        /// nextOid through the single-OID Get with getType 1, and the returned OID starts the next
        /// step. The result holds the step results in order. ret is OK when the walk left the
        /// subtree or stopped advancing, and otherwise it is the failing step's code.
        /// </summary>
        public async Task<Tuple<int, List<OidData>>> GetTreeData(string address, string startOid)
        {
            // count is declared once for the whole walk, so failed rounds in earlier steps count
            // toward the Retransmits limit of later ones. Once that limit is reached, each later
            // step gets one round.
            var count = 0;
            var mibresult = new List<OidData>();
            var ret = (int)ReturnType.ERROR_VALUE;
            var nextOid = startOid;
            while (true)
            {
                // Starts as ERROR_VALUE with no data at each step, so a step that sends nothing
                // counts as a failed attempt instead of reusing the previous step's reply.
                var tuple = new Tuple<int, OidData>((int)ReturnType.ERROR_VALUE, null);
                // Each pass is one round over the enabled versions, and any answer other than
                // ERROR_VALUE ends it early. The Get call inside runs its own fallback and rounds
                // as well, and it sets _priorityVersion itself.
                while (true)
                {
                    if (_config.Snmpv1Enable && _config.Snmpv3Enable)
                    {
                        if (_priorityVersion == SnmpConstants.Version.V3)
                        {
                            if (_config.Snmpv3Enable)
                            {
                                // The v3 attempt is made only when UseBulk is set. The nested Get
                                // picks its own version from the enabled flags and
                                // _priorityVersion, so these blocks decide whether a step is
                                // requested, not which version it goes out with.
                                if (_config.UseBulk)
                                    tuple = await Get(address, nextOid, 1);
                                if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    break;
                                }
                            }

                            if (_config.Snmpv1Enable)
                            {
                                tuple = await Get(address, nextOid, 1);
                                if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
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
                                tuple = await Get(address, nextOid, 1);
                                if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                {
                                    _priorityVersion = SnmpConstants.Version.V1;
                                    break;
                                }
                            }
                            if (_config.Snmpv3Enable)
                            {
                                if (_config.UseBulk)
                                    tuple = await Get(address, nextOid, 1);
                                if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                                {
                                    _priorityVersion = SnmpConstants.Version.V3;
                                    break;
                                }
                            }
                            count++;
                        }
                    }
                    else
                    {
                        if (_config.Snmpv1Enable)
                        {
                            tuple = await Get(address, nextOid, 1);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V1;
                                break;
                            }
                        }

                        if (_config.Snmpv3Enable)
                        {
                            if (_config.UseBulk)
                                tuple = await Get(address, nextOid, 1);
                            if (tuple.Item1 != (int)ReturnType.ERROR_VALUE)
                            {
                                _priorityVersion = SnmpConstants.Version.V3;
                                break;
                            }
                        }
                        count++;
                    }

                    // After a round with no answer, another round runs until count reaches
                    // Retransmits.
                    if (_config.Retransmits <= count)
                    {
                        break;
                    }
                }

                ret = tuple.Item1;
                // The order of these checks matters. When ret is not OK, tuple.Item2 may be null,
                // and the short-circuit keeps it from being read. The walk ends on any error. It
                // also ends when the agent returns the OID that was asked for, which means no
                // progress. It also ends when the returned OID is no longer below startOid: with
                // startOid "1.3.6.1.2.1.1", a returned "1.3.6.1.2.1.10.x" ends it.
                if (ret != (int)ReturnType.ERROR_STS_OK ||
                    nextOid == tuple.Item2.Oid ||
                    tuple.Item2.Oid.IndexOf(startOid + ".", StringComparison.Ordinal) != 0)
                {
                    break;
                }
                // The returned entry is both recorded and used as the next starting point, so each
                // step moves past the last OID returned.
                mibresult.Add(tuple.Item2);
                nextOid = tuple.Item2.Oid;
            }
            return new Tuple<int, List<OidData>>(ret, mibresult);
        }

        /// <summary>
        /// Overload for a single broadcast address.
        /// </summary>
        public List<AsyncOidData> BroadcastGet(string broadcast, List<string> oids)
        {
            var broadcastList = new List<string> { broadcast };
            return BroadcastGet(broadcastList, oids);
        }

        /// <summary>
        /// Sends the same get to every broadcast address from every local IPv4 address, one manager
        /// and one task per pair, and blocks until all tasks end. Only the read community and
        /// bindings are set on each manager. SnmpInit is not called, so the version, v3 credentials
        /// and engine data are not applied. The replies of all managers are merged into one list.
        /// </summary>
        public List<AsyncOidData> BroadcastGet(List<string> broadcastList, List<string> oids)
        {
            var snmps = new List<SnmpManager>();
            var hostName = Dns.GetHostName();
            // Local addresses come from resolving the machine's own host name and keeping the IPv4
            // entries. With none of them, or with an empty broadcastList, no task starts and the
            // result is empty.
            var ipList = Dns.GetHostAddresses(hostName).Where(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToList();

            Task.WaitAll(broadcastList.SelectMany(broadcast => ipList, (broadcast, ip) => Task.Run(() =>
                                    {
                                        var snmp = new SnmpManager { ReceiveTimeout = _config.Timeout };
                                        snmp.SetReadCommunity(_config.ReadCommunity);
                                        oids.ForEach(x => { snmp.SetWant2GetVariableBindings(x); });
                                        // Gives this manager one local address, so each local IPv4
                                        // address sends its own broadcast.
                                        snmp.SpecifyNicIpAddress = ip.ToString();
                                        // The config Timeout is divided by 1000 with integer
                                        // division, so 2500 passes 2 and any value below 1000
                                        // passes 0.
                                        snmp.BroadCastLoad(broadcast, _config.Timeout / 1000);
                                        // Tasks add their managers in parallel, and List is not
                                        // safe for parallel writes, so the adds are locked.
                                        lock (snmps)
                                        {
                                            snmps.Add(snmp);
                                        }
                                    })).ToArray());

            var ret = new List<AsyncOidData>();
            // Managers are read and disposed only after WaitAll, so each one that finished has its
            // replies collected before it is released.
            foreach (var mng in snmps)
            {
                ret.AddRange(mng.GetBroadCastAllValue());
                mng.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Overload for a single broadcast address.
        /// </summary>
        public List<AsyncOidData> BroadcastSet(string broadcast, List<OidData> oids)
        {
            var broadcastList = new List<string> { broadcast };
            return BroadcastSet(broadcastList, oids);
        }

        /// <summary>
        /// Same fan-out as BroadcastGet, except that each manager carries the values to set and the
        /// write community, and sends through BroadcastLoadSet.
        /// </summary>
        public List<AsyncOidData> BroadcastSet(IEnumerable<string> broadcastList, List<OidData> oids)
        {
            var snmps = new List<SnmpManager>();
            var hostName = Dns.GetHostName();
            var ipList = Dns.GetHostAddresses(hostName).Where(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToList();

            Task.WaitAll(broadcastList.SelectMany(broadcast => ipList, (broadcast, ip) => Task.Run(() =>
                                    {
                                        var snmp = new SnmpManager { ReceiveTimeout = _config.Timeout };
                                        snmp.SetWriteCommunity(_config.WriteCommunity);
                                        oids.ForEach(x => { snmp.SetVariableBindings(x); });
                                        snmp.SpecifyNicIpAddress = ip.ToString();
                                        // Same integer division of the timeout as in BroadcastGet.
                                        snmp.BroadCastLoadSet(broadcast, _config.Timeout / 1000);
                                        lock (snmps)
                                        {
                                            snmps.Add(snmp);
                                        }
                                    })).ToArray());

            var ret = new List<AsyncOidData>();
            foreach (var mng in snmps)
            {
                ret.AddRange(mng.GetBroadCastAllValue());
                mng.Dispose();
            }
            return ret;
        }
    }
}

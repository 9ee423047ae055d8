/*
 * Finds printers on the local network in two ways at once: an SNMP broadcast through SnmpManager
 * and a DNS-SD service discovery through NsdManager. SearchMachineAsync starts discovery, waits
 * for the broadcast to time out, stops discovery and merges both lists by address. Each discovered
 * service is checked by IP pattern and model-name prefix, then queried on the thread pool through
 * DeviceAccessUtil, and successful replies are collected under a lock. The isCanceled flag, set by
 * CancelSearchMachine and reset by each new search, is checked at each stage so that late results
 * are discarded.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.Net;
using Android.Net.Nsd;
using NordeRexSharedProject;
using Library.Network.Snmp;
using NordeRexSharedProject.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NordeRexSharedProject.Interfaces;
using System.Text.RegularExpressions;
using System.Threading;

namespace NordeRex.LorveMex.Services
{
    public class MachineSearchService : IMachineSearchService, IDisposable
    {
        NsdManager mNsdManager;
        NsdManager.IDiscoveryListener mDiscoveryListener;
        WifiManager.MulticastLock mMulticastLock;
        Context mContext;
        private const string IP_Pattern = @"^((25[0-4]|2[0-4]\d|1\d{2}|[1-9]?\d)\.){3}(25[0-4]|2[0-4]\d|1\d{2}|[1-9]?\d)$";
        private const string Invalid_IP = "0.0.0.0";

        /// <summary>
        /// Addresses already seen through DNS-SD in the current search, so that each printer is
        /// queried only once.
        /// </summary>
        List<DeviceData> ipList = new List<DeviceData>();
        /// <summary>
        /// Written from thread-pool callbacks and read by the merge, so every access goes through
        /// tcpMachineListLock.
        /// </summary>
        List<AsyncOidData> tcpMachineList = new List<AsyncOidData>();
        object tcpMachineListLock = new object();

        DeviceAccessUtil deviceAccessUtil;

        #region Singleton
        private static MachineSearchService instance;

        private MachineSearchService()
        {
            deviceAccessUtil = new DeviceAccessUtil(NetworkReachabilityService.Instance);
        }

        public static MachineSearchService Instance
        {
            get
            {
                // Lazily created with the application context, so the service does not hold on to
                // any activity.
                if (instance == null)
                {
                    instance = new MachineSearchService();
                    instance.setContext(global::Android.App.Application.Context);
                }

                return instance;
            }
        }
        #endregion Singleton

        /// <summary>
        /// コンテキスト設定
        /// </summary>
        /// <param name="context"></param>
        private void setContext(Context context)
        {
            mContext = context;
        }

        /// <summary>
        /// プリンタ検索の中断
        /// </summary>
        public void CancelSearchMachine()
        {
            // The flag is set first so that SNMP collection, pending device queries and the merge
            // all drop their results.
            isCanceled = true;
            stopTCPSearch();
            clearTcpMachineList();
        }

        void initSearch()
        {
            // Clearing ipList lets printers found in an earlier search be queried again.
            isCanceled = false;
            ipList.Clear();
            clearTcpMachineList();
        }

        bool isCanceled = false;

        /// <summary>
        /// プリンタの検索
        /// </summary>
        /// <param name="timeout">タイムアウト時間(ミリ秒)</param>
        /// <returns>エラーコード,検索結果のDeviceDataリスト</returns>
        public async Task<Tuple<ErrorCode, List<AsyncOidData>>> SearchMachineAsync(int timeout)
        {
            initSearch();

            // TCPの検索
            startTCPSearch();
            // The listener is captured so that, after the await, the code can tell whether another
            // search has replaced it.
            var discoveryListener = mDiscoveryListener;

            // SNMPの検索
            var result = await doSNMPSearch(timeout);
            // Discovery over DNS-SD runs only while the SNMP broadcast waits; results arriving
            // after this point are no longer requested. A search started since (after a cancel)
            // now holds the lock and discovery, and stops them itself.
            if (discoveryListener == mDiscoveryListener)
            {
                stopTCPSearch();
            }

            // 結果をマージ
            var mergedList = mergeMachineList(result.Item2);

            // An error is returned only when SNMP failed and neither method found anything; a
            // failed broadcast with DNS-SD hits still reports success.
            if (result.Item1 != ErrorCode.E00000 && mergedList.Count == 0)
            {
                return result;
            }

            return new Tuple<ErrorCode, List<AsyncOidData>>(ErrorCode.E00000, mergedList);
        }

        async Task<Tuple<ErrorCode, List<AsyncOidData>>> doSNMPSearch(int timeout)
        {
            SnmpManager snmpManager = new SnmpManager
            {
                ReceiveTimeout = timeout
            };

            // Every OID in MachineSearchSnmpOids is requested from each responding device.
            foreach (var oid in DeviceAccessUtil.MachineSearchSnmpOids)
            {
                snmpManager.SetWant2GetVariableBindings(oid);
            }

            int ret = -1;
            await Task.Run(
              () =>
              {
                  // BroadCastLoad blocks until the receive timeout, so it runs on the thread pool.
                  // The target address comes from the NORDEREX_SEARCH_ADDRESS environment
                  // variable, or the limited broadcast address if that is not set.
                  ret = snmpManager.BroadCastLoad(Environment.GetEnvironmentVariable("NORDEREX_SEARCH_ADDRESS") ?? "255.255.255.255");
              });

            List<AsyncOidData> snmpList = new List<AsyncOidData>();

            // 検索が中断されていない場合のみ
            if (!isCanceled)
            {
                snmpList = snmpManager.GetBroadCastAllValue();
            }

            // SnmpErrors.NoError maps to E00000, and any other return code maps to E00105.
            return new Tuple<ErrorCode, List<AsyncOidData>>(ret == SnmpErrors.NoError ? ErrorCode.E00000 : ErrorCode.E00105, snmpList);
        }

        void startTCPSearch()
        {
            // WiFiによるマルチキャスト通信でプリンタからの通知を受け取れるようにする
            var wifi = (WifiManager)mContext.GetSystemService(Context.WifiService);
            mMulticastLock = wifi.CreateMulticastLock("multicastLock");
            // The lock is reference counted, so it stays held until Release is called as many
            // times as Acquire; stopTCPSearch calls Release once per start.
            mMulticastLock.SetReferenceCounted(true);
            mMulticastLock.Acquire();

            // プリンタを検索する
            mNsdManager = (NsdManager)mContext.GetSystemService(Context.NsdService);
            mDiscoveryListener = new DiscoveryListener(mNsdManager, deviceFound);
            // Each service that is found is passed to deviceFound through the listener.
            mNsdManager?.DiscoverServices(DeviceData.GetServiceType(), NsdProtocol.DnsSd, mDiscoveryListener);
        }

        void stopTCPSearch()
        {
            // Exceptions from either call are ignored, so stopping a second time after a cancel
            // returns quietly.
            try
            {
                mMulticastLock?.Release();
                mNsdManager?.StopServiceDiscovery(mDiscoveryListener);
            }
            catch
            { }
        }

        void addTcpMachineList(AsyncOidData data)
        {
            lock (tcpMachineListLock)
            {
                tcpMachineList.Add(data);
            }
        }

        void clearTcpMachineList()
        {
            lock (tcpMachineListLock)
            {
                tcpMachineList.Clear();
            }
        }

        /// <summary>
        /// 検索結果のマージ。
        /// TCPが毎回検索できないための重複チェック。
        /// </summary>
        List<AsyncOidData> mergeMachineList(List<AsyncOidData> snmpList)
        {
            // After a cancel, an empty list is returned whatever the two searches found.
            if (isCanceled)
            {
                return new List<AsyncOidData>();
            }

            if (snmpList.Count == 0)
            {
                // A copy, since later lookups and the next search change the shared list.
                lock (tcpMachineListLock)
                {
                    return new List<AsyncOidData>(tcpMachineList);
                }
            }

            var result = snmpList;

            lock (tcpMachineListLock)
            {
                foreach (var data in tcpMachineList)
                {
                    if (!result.Any((d => d.Address == data.Address)))
                    {
                        result.Add(data);
                    }
                }
            }

            return result;
        }

        void deviceFound(NsdServiceInfo info)
        {
            var deviceInfo = createDeviceInfo(info);

            if (deviceInfo != null)
            {
                // 既存のプリンタは無視して、新規のプリンタのみ取得する
                if (!ipList.Any(d => d.Address == deviceInfo.Address))
                {
                    ipList.Add(deviceInfo);
                    // The device query runs off the discovery callback, with the address as the
                    // work item's state.
                    ThreadPool.QueueUserWorkItem(getDeviceInfo, deviceInfo.Address);
                }
            }
        }

        async void getDeviceInfo(Object obj)
        {
            // Cancellation is checked both before and after the await, because it can arrive while
            // the query is running.
            if (isCanceled)
            {
                return;
            }

            var result = await deviceAccessUtil.GetInitialData((string)obj);
            if (result != null && result.Item1 == ErrorCode.E00000 && !isCanceled)
            {
                addTcpMachineList(result.Item2);
            }
        }

        DeviceData createDeviceInfo(NsdServiceInfo info)
        {
            var ip = info.Host.HostAddress;

            string name;

            try
            {
                // The "product" TXT attribute is decoded as UTF-8 and its surrounding parentheses
                // are trimmed, so "(X)" becomes "X"; if the attribute is missing or cannot be
                // read, the service name is used instead.
                name = System.Text.Encoding.UTF8.GetString(info.Attributes["product"]).Trim(new char[] { '(', ')' });
            }
            catch
            {
                name = info.ServiceName;
            }

            if (isMatchIP(ip) == false)
            {
                return null;
            }

            // The name must start with CommonUtils.BrotherModelNamePrefix (IndexOf equals 0); any
            // other service is ignored.
            if (string.IsNullOrEmpty(name) || name.IndexOf(CommonUtils.BrotherModelNamePrefix) != 0)
            {
                return null;
            }

            return new DeviceData
            {
                Address = ip,
                MachineName = CommonUtils.GetModelNameWithoutBrother(name)
            };
        }

        /// <summary>
        /// IPアドレスの正規表現チェック
        /// </summary>
        bool isMatchIP(string ip)
        {
            Regex reg = new Regex(IP_Pattern);
            return reg.IsMatch(ip) && (!Invalid_IP.Equals(ip));
        }

        public void Dispose()
        {
            // Only the native wrappers are released here; stopping discovery and releasing the
            // lock are left to stopTCPSearch.
            mNsdManager?.Dispose();
            mDiscoveryListener?.Dispose();
            mMulticastLock?.Dispose();
        }
    }
}

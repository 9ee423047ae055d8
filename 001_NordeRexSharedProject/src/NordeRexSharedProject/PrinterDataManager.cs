/*
 * Keeps the app's printer data in static lists shared by every instance: up to five devices shown
 * on screen, the latest SNMP search results, and the devices registered to the logged-in user,
 * parsed from JSON. A search result list handed to SetSnmpSearchDevice is merged into the display
 * list by UpdateSnmpDevice. JSON given to SetUserRegisteredDevices is copied onto matching display
 * entries by UpdateRegisteredInfo. Instance methods use the injected DeviceAccessUtil and
 * ServiceDataManager for network work: device search, reading BOC status, fetching icons with
 * fallbacks and caching them in storage, and removing a device after its notification is
 * deactivated on the server. StorageDataDao persists devices and images.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NordeRex.Resources;
using NordeRexSharedProject.Interfaces;
using NordeRexSharedProject.Models;
using NordeRexSharedProject.Services;
using Java.Util;

namespace NordeRexSharedProject
{
    /// <summary>
    /// Every device list is static, so all instances read and write the same data; an instance only
    /// carries the services its asynchronous network methods need.
    /// </summary>
    public class PrinterDataManager
    {
        /// <summary>
        /// Limit on display entries. UpdateSnmpDevice adds a new serial only while the list holds
        /// fewer than this many, but it still updates entries already present.
        /// </summary>
        private static readonly int MaxNumberOfDevices = 5;
        /// <summary>
        /// 画面表示用機器情報
        /// </summary>
        private static List<MachineInformation> mDisplayDevices = new List<MachineInformation>();
        /// <summary>
        /// ログインユーザー登録済み機器情報
        /// </summary>
        private static List<EbisDeviceStatusInfo> mUserRegisteredDevices = new List<EbisDeviceStatusInfo>();
        /// <summary>
        /// ログインユーザーデータ取得可否
        /// </summary>
        public static bool IsUserDevicesObtained { get; set; } = false;

        /// <summary>
        /// Used by SearchDevice, StopSearchDevice, GetIndividualInfo, GetPrinterImageOnline and
        /// getInkStatus for all printer access.
        /// </summary>
        private DeviceAccessUtil deviceAccessUtil;
        /// <summary>
        /// Built from the network reachability passed to the constructor; RemoveMyDevice uses it to
        /// ask the server to deactivate notifications.
        /// </summary>
        private ServiceDataManager serviceManager;
        /// <summary>
        /// Optional. When it is null, SearchDevice skips every analytics event.
        /// </summary>
        private IAnalyticsService analyticsService;
        /// <summary>
        /// SNMP通信検索結果結果(画面表示用機器情報とは分けてある)
        /// </summary>
        private static List<MachineInformation> mSnmpSearchDevices;

        /// <summary>
        /// Only wires the services and leaves the static lists alone, so creating another instance
        /// does not reset devices that are already loaded.
        /// </summary>
        public PrinterDataManager(INetworkReachability nw, DeviceAccessUtil util, IAnalyticsService service = null)
        {
            deviceAccessUtil = util;
            serviceManager = new ServiceDataManager(nw);
            analyticsService = service;
        }

        /// <summary>
        /// 画面に表示可能な機器数取得
        /// </summary>
        public static int NumberOfDisplayDevices
        {
            // Guards against a null list even though the field starts as an empty list.
            get { return (mDisplayDevices != null) ? mDisplayDevices.Count : 0; }
        }

        /// <summary>
        /// 画面に表示可能な機器のシリアル番号取得
        /// 画面表示位置は配列の先頭への相対位置に依存するので、別途どこかに番号を記憶する必要なし
        /// </summary>
        public static List<string> SerialNumberOfDisplayDevices
        {
            get
            {
                // An empty display list gives null rather than an empty list, so callers must
                // check for null. The order of serials matches the screen order.
                if (NumberOfDisplayDevices == 0)
                {
                    return null;
                }
                var result = new List<string>();
                foreach (var n in mDisplayDevices)
                {
                    result.Add(n.DeviceSerialNumber);
                }
                return result;
            }
        }

        /// <summary>
        /// 機器情報取得
        /// </summary>
        /// <param name="serialNumber">機器シリアル番号</param>
        /// <returns>機器情報</returns>
        public static MachineInformation GetMachineInformation(string serialNumber)
        {
            // An empty list short-circuits to null. Otherwise the lookup below uses exact,
            // case-sensitive string equality, and the first match wins if a serial appears twice.
            if (mDisplayDevices == null || mDisplayDevices.Count < 1)
            {
                return null;
            }
            return mDisplayDevices.Where(n => n.DeviceSerialNumber.Equals(serialNumber)).FirstOrDefault();
        }
        /// <summary>
        /// 機器情報取得
        /// </summary>
        /// <param name="index">機器の位置</param>
        /// <returns>機器情報</returns>
        public static MachineInformation GetMachineInformation(int index)
        {
            // Checks both ends of the range. For a list of 3, indexes 0 to 2 return an item, while
            // index 3 fails because 3 < 4 and gives null.
            if (mDisplayDevices == null || index < 0 || mDisplayDevices.Count < index + 1)
            {
                return null;
            }
            return mDisplayDevices[index];
        }
        /// <summary>
        /// 指定したシリアル番号の機器の位置(インデックス)の取得
        /// </summary>
        /// <param name="sn">機器のシリアル番号</param>
        /// <returns>indexもしくは取得失敗時は-1</returns>
        public static int GetMachineIndex(string sn)
        {
            if (mDisplayDevices == null || mDisplayDevices.Count < 1)
            {
                return -1;
            }
            // FindIndex also returns -1 when no serial matches, so callers get one value for both
            // an empty list and an unknown serial.
            return mDisplayDevices.FindIndex(n => n.DeviceSerialNumber.Equals(sn));
        }

        /// <summary>
        /// 画面表示可能機器情報を取得する
        /// </summary>
        public static bool LoadHoldDevices()
        {
            // The list is cleared before loading so that stored devices replace the current
            // entries rather than being added to them.
            mDisplayDevices.Clear();
            var ok = StorageDataDao.GetHoldDevices(ref mDisplayDevices);
            if (!ok)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 画面表示している機器情報をストレージに保存する
        /// </summary>
        public static bool SaveHoldDevices()
        {
            // Writes the current display list as it stands, including IP, supply and thumbnail
            // changes made by the merges and fetches in this class.
            return StorageDataDao.SetHoldDevices(mDisplayDevices);
        }
        /// <summary>
        /// SNMP通信検索結果をセットする
        /// </summary>
        /// <param name="info">Snmp検索結果の機器情報</param>
        public static void SetSnmpSearchDevice(List<MachineInformation> info)
        {
            // Stores the caller's list reference, not a copy. SearchDevice later clears this same
            // list in place, which also empties it for whoever passed it in.
            mSnmpSearchDevices = info;
        }
        /// <summary>
        /// 画面表示可能機器情報にsnmp通信検索結果を反映する
        /// </summary>
        public static void UpdateSnmpDevice()
        {
            // Does nothing until a search result list has been set.
            if (mSnmpSearchDevices == null)
            {
                return;
            }
            foreach (MachineInformation m in mSnmpSearchDevices)
            {
                // An existing entry is matched by serial. It gets the new IP, timestamp, and
                // colour statuses and volumes. ModelName and Mono stay unchanged.
                var info = mDisplayDevices.Where(n => n.DeviceSerialNumber.Equals(m.DeviceSerialNumber)).FirstOrDefault();
                if (info != null)
                {
                    info.IPAddress = m.IPAddress;

                    // Resetting this flag makes GetIndividualInfo query BOC status again instead
                    // of returning its cached success. IsDeviceRegisterable returns E00015 until
                    // that query succeeds.
                    info.BocInfoObtained = false;   // 再度状態取得が必要
                    info.LastUpdateTime = m.LastUpdateTime;
                    assignSuppliesStatus(info.Supplies, m.Supplies);
                }
                else if (mDisplayDevices.Count < MaxNumberOfDevices)
                {
                    // A new serial is added only while the display list is under the cap, so later
                    // results are dropped. Example: with 4 entries and 3 new serials in the
                    // search, only the first new one in search order is added.
                    var add = new MachineInformation()
                    {
                        DeviceSerialNumber = m.DeviceSerialNumber,
                        ModelName = m.ModelName,
                        IPAddress = m.IPAddress,
                        LastUpdateTime = m.LastUpdateTime,
                    };
                    // Mono is copied separately because assignSuppliesStatus copies only the four
                    // colour statuses and volumes.
                    add.Supplies.Mono = m.Supplies.Mono;
                    assignSuppliesStatus(add.Supplies, m.Supplies);
                    mDisplayDevices.Add(add);
                }
            }
        }
        /// <summary>
        /// 画面表示しているログインユーザー登録済み機器情報を更新する
        /// </summary>
        public static void UpdateRegisteredInfo()
        {
            // Only display entries whose serial matches a registered device are updated.
            // Registered devices that are not on screen are neither added nor changed.
            foreach (EbisDeviceStatusInfo m in mUserRegisteredDevices)
            {
                var info = mDisplayDevices.Where(n => n.DeviceSerialNumber.Equals(m.SerialNumber)).FirstOrDefault();
                if (info != null)
                {
                    info.ModelName = m.ProductName;
                    assignSuppliesStatus(info.Supplies, m.Supplies);
                    // LastUpdate is null when the JSON timestamp could not be converted, and then
                    // the display entry keeps its current time.
                    if (m.LastUpdate.HasValue)
                    {
                        info.LastUpdateTime = m.LastUpdate.Value;
                    }
                }
            }
        }
        /// <summary>
        /// ログインユーザーに登録ずみの機器の確認
        /// </summary>
        /// <param name="serialNumber">機器シリアル番号</param>
        /// <returns>true:登録済み false:未登録</returns>
        public static bool IsMyRegisteredDevice(string serialNumber)
        {
            if (mUserRegisteredDevices.Count == 0)
            {
                return false;
            }
            // Registration alone counts here. Whether notification is enabled does not matter,
            // unlike IsNotifiedDevice.
            var dev = mUserRegisteredDevices.Where(n => n.SerialNumber.Equals(serialNumber)).FirstOrDefault();
            return dev != null;
        }
        /// <summary>
        /// ログインユーザーが通知希望している機器の確認
        /// </summary>
        /// <param name="serialNumber">機器シリアル番号</param>
        /// <returns>true:通知希望中 false:いずれでもない</returns>
        public static bool IsNotifiedDevice(string serialNumber)
        {
            if (mUserRegisteredDevices.Count == 0)
            {
                return false;
            }
            var dev = mUserRegisteredDevices.Where(n => n.SerialNumber.Equals(serialNumber)).FirstOrDefault();
            // A registered device with notification disabled returns false here but true from
            // IsMyRegisteredDevice.
            return dev != null && dev.IsNotificationEnabled;
        }
        /// <summary>
        /// 画面表示可能機器情報を取得
        /// </summary>
        /// <returns>機器情報リスト</returns>
        public static List<MachineInformation> GetDevices()
        {
            // Returns the live static list, so changes the caller makes affect every later lookup
            // and the next SaveHoldDevices.
            return mDisplayDevices;
        }
        /// <summary>
        /// 登録デバイス情報リストを取得
        /// </summary>
        /// <param name="jsonString">jsonデータ文字列</param>
        /// <returns>成功=true, 失敗=false</returns>
        public static bool SetUserRegisteredDevices(string jsonString)
        {
            // The list is cleared before parsing, so a parse failure leaves it empty.
            // IsUserDevicesObtained keeps its previous value in that case.
            mUserRegisteredDevices.Clear();

            // A non-null Item2 from the helper is treated as failure, and Item1 is then not read.
            var ret = JsonHelper.GetObjectFromJsonString<JsonEbisUserDevices>(jsonString);
            if (ret.Item2 != null)
            {
                //取得に失敗でもデータがないわけではないため
                return false;
            }
            foreach (var d in ret.Item1.devices)
            {
                var newInfo = new EbisDeviceStatusInfo();
                newInfo.SerialNumber = d.serialNumber;
                newInfo.ProductName = d.modelName;
                // Only the exact lowercase string "true" enables notification. "True", "false",
                // null or empty all give false.
                newInfo.IsNotificationEnabled = !string.IsNullOrEmpty(d.isRegistered) && "true".Equals(d.isRegistered);
                if (d.consumables != null)
                {
                    try
                    {
                        // The confirmation time is read as Unix seconds and converted to local
                        // time. A value outside the supported range throws and is caught below,
                        // leaving LastUpdate null. Zero is in range, so it converts rather than
                        // counting as missing.
                        newInfo.LastUpdate = DateTimeOffset.FromUnixTimeSeconds(d.consumables.consumableConfirmationTime).LocalDateTime;
                    }
                    catch (Exception)
                    {
                        newInfo.LastUpdate = null;
                    }
                    // Black toner is read whenever consumables are present. The three colour
                    // toners decide whether the device counts as mono.
                    newInfo.Supplies.VolumeBlack = d.consumables.black.percent;
                    newInfo.Supplies.StatusBlack = DeviceAccessUtil.GetInkStatusFromMib(d.consumables.black.status);
                    // If any one of magenta, cyan or yellow is missing, the device is marked mono
                    // and none of the colour values are set, even the ones present. Drum, waste
                    // toner, belt and counter data are not copied at all.
                    if (d.consumables.magenta == null || d.consumables.cyan == null || d.consumables.yellow == null)
                    {
                        newInfo.Supplies.Mono = true;
                    }
                    else
                    {
                        newInfo.Supplies.VolumeMagenta = d.consumables.magenta.percent;
                        newInfo.Supplies.StatusMagenta = DeviceAccessUtil.GetInkStatusFromMib(d.consumables.magenta.status);
                        newInfo.Supplies.VolumeCyan = d.consumables.cyan.percent;
                        newInfo.Supplies.StatusCyan = DeviceAccessUtil.GetInkStatusFromMib(d.consumables.cyan.status);
                        newInfo.Supplies.VolumeYellow = d.consumables.yellow.percent;
                        newInfo.Supplies.StatusYellow = DeviceAccessUtil.GetInkStatusFromMib(d.consumables.yellow.status);
                    }
                }
                // Devices without a consumables block are still added, with default supply values
                // and a null LastUpdate.
                mUserRegisteredDevices.Add(newInfo);
            }
            // Set only after every device has been converted, so it means that user data was
            // parsed successfully at least once.
            IsUserDevicesObtained = true;
            return true;
        }
        /// <summary>
        /// 機器登録可能かを確認する
        /// </summary>
        /// <param name="serialNumber">機器シリアル番号</param>
        /// <returns>Eコード</returns>
        public static ErrorCode IsDeviceRegisterable(string serialNumber)
        {
            // Checks run in a fixed order, and the first failing one decides the code: unknown
            // serial gives E00010, no IP gives E00004, BOC info not yet read gives E00015, and BOC
            // function version below 2 gives E00017. GetIndividualInfo must therefore succeed
            // before this can pass.
            var info = GetMachineInformation(serialNumber);
            if (info == null)
            {
                return ErrorCode.E00010;
            }
            if (string.IsNullOrEmpty(info.IPAddress))
            {
                return ErrorCode.E00004;
            }
            if (!info.BocInfoObtained)
            {
                return ErrorCode.E00015;
            }
            if (info.BocFunctionVersion < 2)
            {
                return ErrorCode.E00017;
            }
            // When the connect status is 2, the device passes only if it is already in the user's
            // registered list, and E00018 is returned otherwise. Any other status passes.
            if (info.BocConnectStatus == 2)
            {
                if (!IsMyRegisteredDevice(serialNumber))
                {
                    return ErrorCode.E00018;
                }
                else
                {
                    return ErrorCode.E00000; //続行
                }
            }
            return ErrorCode.E00000;
        }

        /// <summary>
        /// ユーザー登録デバイスリストに追加
        /// </summary>
        /// <param name="serialNumber">シリアル番号</param>
        /// <returns>成功=true, 失敗=false</returns>
        public static bool AddToUserRegisteredDevices(string serialNumber, bool subscription)
        {
            // Source data comes from the display list, so a serial that is not displayed cannot be
            // added. No existing entry is checked, so a serial added twice gets two entries, and
            // lookups use the first.
            var dev = GetMachineInformation(serialNumber);
            if (dev == null)
            {
                return false;
            }
            var newDevice = new EbisDeviceStatusInfo()
            {
                SerialNumber = serialNumber,
                ProductName = dev.ModelName,
                LastUpdate = dev.LastUpdateTime,
                IsNotificationEnabled = subscription,
            };
            // Mono is not copied by this helper, so the new entry keeps the default value from its
            // constructor.
            assignSuppliesStatus(newDevice.Supplies, dev.Supplies);
            mUserRegisteredDevices.Add(newDevice);
            return true;
        }
        public static bool RemoveFromUserRegisteredDevices(string serialNumber)
        {
            // Removes only the first entry with this serial. The display list and storage are not
            // touched.
            var dev = mUserRegisteredDevices.Where(n => n.SerialNumber.Equals(serialNumber)).FirstOrDefault();
            if (dev == null)
            {
                return false;
            }
            mUserRegisteredDevices.Remove(dev);
            return true;
        }
        public static void GetPrinterImageOffline(string serialNumber)
        {
            // Uses only stored data and makes no network call. If storage has no image, the
            // current thumbnail is kept.
            var dev = mDisplayDevices.Where(n => n.DeviceSerialNumber.Equals(serialNumber)).FirstOrDefault();
            if (dev == null)
            {
                return;
            }
            var base64Image = StorageDataDao.LoadImageData(dev.DeviceSerialNumber);
            if (!string.IsNullOrEmpty(base64Image))
            {
                dev.Thumbnail = base64Image;
            }
        }
        /// <summary>
        /// Copies exactly eight fields, the status and volume of each of the four colours. Mono and
        /// any other fields of dest keep their values.
        /// </summary>
        private static void assignSuppliesStatus(SuppliesInformation dest, SuppliesInformation source)
        {
            dest.StatusMagenta = source.StatusMagenta;
            dest.StatusCyan = source.StatusCyan;
            dest.StatusYellow = source.StatusYellow;
            dest.StatusBlack = source.StatusBlack;
            dest.VolumeMagenta = source.VolumeMagenta;
            dest.VolumeCyan = source.VolumeCyan;
            dest.VolumeYellow = source.VolumeYellow;
            dest.VolumeBlack = source.VolumeBlack;
        }

        /// <summary>
        /// デバイスのオンライン検索を実施する
        /// このメソッドはデバイス検索専用
        /// </summary>
        public async Task<ErrorCode> SearchDevice(IMachineSearchService machineSearchService)
        {
            // Before searching, every display device that is not notification-enabled has its
            // online info reset. A device the search does not reach then shows offline data, while
            // notified devices keep their last values.
            foreach (var m in mDisplayDevices)
            {
                if (!IsNotifiedDevice(m.DeviceSerialNumber))    //通知希望中の機器はオフラインで表示している
                {
                    m.ResetOnlineInfo();    //オンラインで更新できなければオフラインと同じ情報となる
                }
            }
            if (mSnmpSearchDevices != null)
            {
                // Cleared in place rather than replaced, so the count checked below cannot include
                // devices from an earlier search.
                mSnmpSearchDevices.Clear();
            }

            ErrorCode result = await deviceAccessUtil.SearchDevice(machineSearchService);

            // Logs success with the found count when the search list is non-empty. Otherwise it
            // logs SaveOnly if saved display devices exist, else Failed. Example: no devices found
            // but 2 saved gives SaveOnly. The search's error code is returned unchanged in every
            // case.
            if (analyticsService != null)
            {
                if (mSnmpSearchDevices != null && mSnmpSearchDevices.Count > 0)
                {
                    var parameters = AnalyticsServiceBase.GetFirebaseSendDataAppVersion();
                    parameters.Add(AnalyticsServiceBase.ParamId_Search_Number, mSnmpSearchDevices.Count);
                    analyticsService.LogEvent(AnalyticsServiceBase.EventId_MachineSearch_Success, parameters);
                }
                else if (mDisplayDevices.Count > 0)
                {
                    analyticsService.LogEventWithVersion(AnalyticsServiceBase.EventId_MachineSearch_SaveOnly);
                }
                else
                {
                    analyticsService.LogEventWithVersion(AnalyticsServiceBase.EventId_MachineSearch_Failed);
                }
            }

            return result;
        }

        public void StopSearchDevice(IMachineSearchService machineSearchService)
        {
            // Only passes the stop request to DeviceAccessUtil. The static lists are left as they
            // are.
            deviceAccessUtil.StopSearchDevice(machineSearchService);
        }

        /// <summary>
        /// 指定したシリアル番号の機器の詳細情報を取得する
        /// 画面表示可能機器情報に登録されていることが前提
        /// インク状態はmibで取得できるが、表示用アイコン取得のほうが重いので先にアイコンを取ることにして、そのときについでに確認
        ///  印刷可能状態の確認(mib応答)は行う 
        /// </summary>
        /// <param name="serialNumber">機器シリアル番号</param>
        /// <returns>Eコード</returns>
        public async Task<ErrorCode> GetIndividualInfo(string serialNumber)
        {
            // Starts as failure, and only a successful BOC read changes it to E00000.
            ErrorCode result = ErrorCode.E00016;
            ErrorCode err = ErrorCode.E00016;
            var item = mDisplayDevices.Where(n => n.DeviceSerialNumber.Equals(serialNumber)).FirstOrDefault();
            if (item == null)
            {
                return ErrorCode.E00016;
            }
            // Cached result. No network call is made until UpdateSnmpDevice clears the flag again.
            if (item.BocInfoObtained)
            {
                return ErrorCode.E00000;
            }

            // Any failure from getBocStatus is reported as E00016, and the flag stays false so the
            // next call retries.
            err = await getBocStatus(item);
            if(err == ErrorCode.E00000)
            {
                result = ErrorCode.E00000;
                item.BocInfoObtained = true;
            }
            else
            {
                result = ErrorCode.E00016;
            }
            return result;
        }

        /// <summary>
        /// 指定シリアル番号の機器のプリンタ表示用画像を取得する
        /// ストレージに画像があればそれを使い、なければオンラインでアイコンを取得する
        /// </summary>
        /// <param name="serialNumber">機器シリアル番号</param>
        /// <returns>Eコード</returns>
        public async Task<ErrorCode> GetPrinterImageOnline(string serialNumber)
        {
            // An unknown serial gives E00010, to tell it apart from the E00016 returned for
            // network failures.
            var item = GetMachineInformation(serialNumber);
            if (item == null)
            {
                return ErrorCode.E00010;
            }

            // A stored image takes priority, and the method then returns E00000 without contacting
            // the printer.
            var base64Image = StorageDataDao.LoadImageData(serialNumber);
            if (!string.IsNullOrEmpty(base64Image))
            {
                item.Thumbnail = base64Image;
            }
            else
            {
                // A device without an IP cannot be fetched and falls through to E00016.
                if (!string.IsNullOrEmpty(item.IPAddress))
                {
                    var accessSucceeded = false;
                    Tuple<HttpErrorKind, string> base64Ret = null;
                    Tuple<ErrorCode, string> getIconRet;
                    // Up to four icon requests run in a fixed order: the large and then the small
                    // icon at the path the printer gives over SNMP, then the large and the small
                    // icon at the fixed path. The first one that returns a non-empty image stops
                    // the rest.
                    if (!accessSucceeded)
                    {
                        getIconRet = await deviceAccessUtil.GetIconUri(item.IPAddress, isLarge: true, isSnmp: true);
                        if (getIconRet.Item1 == ErrorCode.E00000 && !string.IsNullOrEmpty(getIconRet.Item2))
                        {
                            base64Ret = await getIconAsync(getIconRet.Item2);
                            // A URI lookup that fails or gives an empty URI moves to the next
                            // attempt without an HTTP request. A download that yields no Base64
                            // text also moves on.
                            accessSucceeded = !string.IsNullOrEmpty(base64Ret.Item2);
                        }
                        else
                        {
                            accessSucceeded = false;
                        }
                    }
                    if (!accessSucceeded)
                    {
                        getIconRet = await deviceAccessUtil.GetIconUri(item.IPAddress, isLarge: false, isSnmp: true);
                        if (getIconRet.Item1 == ErrorCode.E00000 && !string.IsNullOrEmpty(getIconRet.Item2))
                        {
                            base64Ret = await getIconAsync(getIconRet.Item2);
                            accessSucceeded = !string.IsNullOrEmpty(base64Ret.Item2);
                        }
                        else
                        {
                            accessSucceeded = false;
                        }
                    }
                    if (!accessSucceeded)
                    {
                        getIconRet = await deviceAccessUtil.GetIconUri(item.IPAddress, isLarge: true, isSnmp: false);
                        if (getIconRet.Item1 == ErrorCode.E00000 && !string.IsNullOrEmpty(getIconRet.Item2))
                        {
                            base64Ret = await getIconAsync(getIconRet.Item2);
                            accessSucceeded = !string.IsNullOrEmpty(base64Ret.Item2);
                        }
                        else
                        {
                            accessSucceeded = false;
                        }
                    }
                    if (!accessSucceeded)
                    {
                        getIconRet = await deviceAccessUtil.GetIconUri(item.IPAddress, isLarge: false, isSnmp: false);
                        if (getIconRet.Item1 == ErrorCode.E00000 && !string.IsNullOrEmpty(getIconRet.Item2))
                        {
                            base64Ret = await getIconAsync(getIconRet.Item2);
                            accessSucceeded = !string.IsNullOrEmpty(base64Ret.Item2);
                        }
                        else
                        {
                            accessSucceeded = false;
                        }
                    }

                    // The first image that downloads is shown and saved to storage under the
                    // serial, so later calls and GetPrinterImageOffline reuse it without network
                    // access.
                    if (accessSucceeded && base64Ret != null)
                    {
                        item.Thumbnail = base64Ret.Item2;
                        StorageDataDao.SaveImageData(item.DeviceSerialNumber, base64Ret.Item2);
                        return ErrorCode.E00000;
                    }
                    else
                    {
                        return ErrorCode.E00016;
                    }
                }
                return ErrorCode.E00016;
            }
            return ErrorCode.E00000;
        }

        /// <summary>
        /// デバイスのインク情報を取得する
        /// </summary>
        /// <param name="item">デバイス情報</param>
        /// <returns>成功可否</returns>
        private async Task<ErrorCode> getInkStatus(MachineInformation item)
        {
            // On success, all eight supply fields are overwritten and LastUpdateTime is set to
            // local now. Any failure, including a missing IP, returns E00016 and leaves the item
            // unchanged.
            if (item == null)
            {
                return ErrorCode.E00016;
            }
            if (!string.IsNullOrEmpty(item.IPAddress))
            {
                var result = await deviceAccessUtil.GetSuppliesInformation(item.IPAddress);
                if (result.Item1 == ErrorCode.E00000 && result.Item2 != null)
                {
                    item.Supplies.VolumeMagenta = result.Item2.VolumeMagenta;
                    item.Supplies.VolumeCyan = result.Item2.VolumeCyan;
                    item.Supplies.VolumeYellow = result.Item2.VolumeYellow;
                    item.Supplies.VolumeBlack = result.Item2.VolumeBlack;
                    item.Supplies.StatusMagenta = result.Item2.StatusMagenta;
                    item.Supplies.StatusCyan = result.Item2.StatusCyan;
                    item.Supplies.StatusYellow = result.Item2.StatusYellow;
                    item.Supplies.StatusBlack = result.Item2.StatusBlack;
                    item.LastUpdateTime = DateTime.Now;
                }
                else
                {
                    return ErrorCode.E00016;
                }
            }
            else
            {
                return ErrorCode.E00016;
            }
            return ErrorCode.E00000;
        }
        private async Task<Tuple<HttpErrorKind, string>> getIconAsync(string url)
        {
            Tuple<HttpErrorKind, Stream> result = await HttpClientService.Instance.GetStream(url, 5);
            string base64Image = null;
            // Only a success kind with a stream produces Base64 text. Otherwise the error kind
            // comes back with null text, which GetPrinterImageOnline treats as a failed attempt.
            if (result.Item1 == HttpErrorKind.HEK_SUCCESS && result.Item2 != null)
            {
                // The whole stream content is encoded, giving the string that is stored as the
                // thumbnail.
                base64Image = System.Convert.ToBase64String((result.Item2 as MemoryStream).ToArray());
                return new Tuple<HttpErrorKind, string>(result.Item1, base64Image);
            }
            return new Tuple<HttpErrorKind, string>(result.Item1, null);
        }

        /// <summary>
        /// デバイスからboc状態情報を取得する
        /// </summary>
        /// <param name="item">デバイス情報</param>
        /// <returns>成功可否</returns>
        private async Task<ErrorCode> getBocStatus(MachineInformation item)
        {
            // Any non-success code, whatever its cause, is reported as E00016, and the item is
            // left unchanged.
            var result = await deviceAccessUtil.GetBocStatus(item.IPAddress);
            if (result.Item1 != ErrorCode.E00000)
            {
                //Bocに非対応の機器
                return ErrorCode.E00016;
            }
            else
            {
                // The first array element becomes the function version and the second the connect
                // status. IsDeviceRegisterable compares these with 2.
                item.BocFunctionVersion = result.Item2[0];
                item.BocConnectStatus = result.Item2[1];
            }
            return ErrorCode.E00000;
        }
        /// <summary>
        /// 対象デバイスの削除を行う（ホーム画面から呼ばれる）
        /// 対象デバイスがログインユーザー登録中であれば、ebisサーバに該当デバイスの通知停止要求を行う
        /// ebisサーバ要求が失敗した場合はローカルの保有デバイスリストから削除しない
        /// </summary>
        /// <param name="serialNumber">削除対象デバイスのシリアル番号</param>
        /// <returns>成功可否のErrorCode</returns>
        public async Task<ErrorCode> RemoveMyDevice(string serialNumber)
        {
            // A registered device is removed locally only after the server deactivates its
            // notification. On failure the server's code is returned and the display list and
            // storage are unchanged. An unregistered device is removed without any server call.
            if (IsMyRegisteredDevice(serialNumber))
            {
                ErrorCode res = await serviceManager.DeactivateNotification(serialNumber);
                if (res != ErrorCode.E00000)
                {
                    return res;
                }
                else
                {
                    removeDeviceFromLocal(serialNumber);
                }
            }
            else
            {
                removeDeviceFromLocal(serialNumber);
            }
            return ErrorCode.E00000;
        }
        private void removeDeviceFromLocal(string serialNumber)
        {
            // Removes the display entry if present, then deletes the stored record whether or not
            // a display entry was found.
            var info = mDisplayDevices.Where(n => n.DeviceSerialNumber.Equals(serialNumber)).FirstOrDefault();
            if (info != null)
            {
                mDisplayDevices.Remove(info);
            }
            StorageDataDao.DeleteDevice(serialNumber);
        }

        /// <summary>
        /// 単体テスト用に静的データを削除する
        /// </summary>
        /// <param name="sender">テストクラス名を受け取りクリア範囲を決める</param>
        public void ClearDevicesForUnitTest(object sender)
        {
            // Only callers whose type name contains one of these three strings clear the static
            // state. Any other caller leaves everything as it is.
            var className = sender.GetType().Name;
            if (className.Contains("Test_PrinterDataManager")
                || className.Contains("Test_BocRegisterUtil") 
                || className.Contains("Test_ServiceDataManager"))
            {
                if (mDisplayDevices != null)
                {
                    mDisplayDevices.Clear();
                }
                if (mSnmpSearchDevices != null)
                {
                    mSnmpSearchDevices.Clear();
                }
                if (mUserRegisteredDevices != null)
                {
                    mUserRegisteredDevices.Clear();
                }
                IsUserDevicesObtained = false;
            }
        }
        /// <summary>
        /// Holds one registered device. The constructor creates Supplies so that the parsing and
        /// copying code can set supply fields without null checks.
        /// </summary>
        private class EbisDeviceStatusInfo
        {
            public string SerialNumber { get; set; }
            public string ProductName { get; set; }
            public SuppliesInformation Supplies { get; set; }
            public DateTime? LastUpdate { get; set; }
            public bool IsNotificationEnabled { get; set; }
            public EbisDeviceStatusInfo()
            {
                Supplies = new SuppliesInformation();
            }
        }
    }
}

/*
 * Brings the app in step with its back-end service. It fetches the service URL table, issues and
 * stores an app ID, loads the list of purchasable models, and reads the registered printers. It
 * also turns printer notification on and off, builds shop cart links with SKU and campaign
 * parameters, and exchanges the consent flags. The URL table, the model list and the two
 * "obtained" flags are static, so every instance shares them. A second instance therefore skips
 * whatever an earlier instance has already fetched. GetInitialInformation must succeed before the
 * other server calls can use the URL properties, because those properties stay null until
 * SetAllUrls has parsed the URL list.
 */
using NordeRex.Resources;
using NordeRexSharedProject.Interfaces;
using NordeRexSharedProject.Models;
using NordeRexSharedProject.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace NordeRexSharedProject
{
    public class ServiceDataManager
    {
        // sender id
        public static readonly string FirebaseAuthorizedEntity = "YOUR_FCM_SENDER_ID";
        // scope
        public static readonly string FirebaseScope = "FCM";

        /// <summary>
        /// This may be null. Every network check in the class is guarded by a null test, so with no
        /// reachability object each call goes straight to the server.
        /// </summary>
        private INetworkReachability mNetworkReachability;
        private static readonly string bie_cart_url_develop = "https://cms-test.shop.example/api/sitecore/NordeRex/GetCart";
        private static readonly string bie_cart_url_qa      = "https://cms-uat.shop.example/api/sitecore/NordeRex/GetCart";
        private static readonly string bie_cart_url_product = "https://www.shop.example/api/sitecore/NordeRex/GetCart";
        /// <summary>
        /// There are nine placeholders in order: cart base URL, model, country, language, serial,
        /// then the four utm values. GetAddCartUrl fills utm_content with the portal form of the
        /// model name, not with the raw model.
        /// </summary>
        private static readonly string AddCartUrlFormat = "{0}?model={1}&country={2}&lang={3}&sn={4}&utm_source={5}&utm_medium={6}&utm_campaign={7}&utm_content={8}";
        private static readonly string UtmSource = "my-supplies";
        private static readonly string UtmMedium = "app";
        /// <summary>
        /// GetAddCartUrl picks one of these three campaign values. "no-event" is used when the app
        /// was not started from a notification, or when the notification type is neither Ink nor
        /// Coupon.
        /// </summary>
        private static readonly string UtmCampaignNoEvent = "no-event";
        private static readonly string UtmCampaignInkNotification = "supply";
        private static readonly string UtmCampaignCouponNotification = "promo";
        /// <summary>
        /// SetAllUrls and SetSupportModel set these flags to true, and only ClearObtainedInfo sets
        /// them back to false. GetInitialInformation reads them to skip steps that are already
        /// done.
        /// </summary>
        public static bool IsSupportedModelObtained { get; set; } = false;
        public static bool IsUrlsObtained { get; set; } = false;
        /// <summary>
        /// SetSupportModel fills this list without adding duplicates. It only grows, except when
        /// ClearObtainedInfo empties it.
        /// </summary>
        private static List<string> mSupportedModel = new List<string>();
        private EBISAccessUtil ebisAccessUtil;
        /// <summary>
        /// The value is in milliseconds: 60 * 1000 gives a 60 second wait before
        /// re-reading the device list after a register attempt that ended in a wait error.
        /// </summary>
        public static int SUBSCRIBE_WAIT_MILLISECONDS = 60 * 1000;
        /// <summary>
        /// DeactivateNotification waits this long, 30 seconds, after a wait error before it
        /// re-reads the device list.
        /// </summary>
        public static int UNSUBSCRIBE_WAIT_MILLISECONDS = 30 * 1000;
        /// <summary>
        /// This is the shared URL table, keyed by the service names in SetAllUrls. Every property
        /// such as RegisterDeviceUrl returns null until SetAllUrls has stored a URL for that name.
        /// </summary>
        private static BasAccessUrlInfo mAccessUrls = new BasAccessUrlInfo();

        /// <summary>
        /// Holds one URL per server operation. Each property is filled from the entry with the
        /// matching name in the server's URL list.
        /// </summary>
        class BasAccessUrlInfo
        {
            public string get_urls_url { get; set; }
            public string get_app_version { get; set; }
            public string register_appid { get; set; }
            public string support_device_url { get; set; }
            public string get_sku_url { get; set; }
            public string get_pin_code { get; set; }
            public string get_registered_devices { get; set; }
            public string register_device { get; set; }
            public string delete_device { get; set; }
            public string register_notification_id { get; set; }
            public string get_coupons { get; set; }
            public string get_offer_agree { get; set; }
            public string register_offer_agree { get; set; }

            /// <summary>
            /// ClearObtainedInfo calls this to reset the table before a test run.
            /// </summary>
            public void ClearUrls()
            {
                this.get_urls_url = null;
                this.register_appid = null;
                this.support_device_url = null;
                this.get_sku_url = null;
                this.get_pin_code = null;
                this.get_registered_devices = null;
                this.register_device = null;
                this.delete_device = null;
                this.register_notification_id = null;
                this.get_coupons = null;
                this.get_offer_agree = null;
                this.register_offer_agree = null;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ServiceDataManager(INetworkReachability nw)
        {
            // Each instance gets its own access helper. All fetched data still ends up in the
            // static members or in storage.
            this.ebisAccessUtil = new EBISAccessUtil();
            mNetworkReachability = nw;
        }

        /// <summary>
        /// 購入対象のモデルか、checkする
        /// </summary>
        /// <param name="model">対象のモデル名</param>
        /// <returns></returns>
        public static bool IsPurchasableModel(string model)
        {
            // This is a substring test: the model matches if any stored entry occurs inside it.
            // For example, with "AB-1" stored, both "AB-100" and "AB-1X" count as purchasable.
            // With an empty list, FindIndex returns -1 and the result is false.
            int i = mSupportedModel.FindIndex(x => model.Contains(x));
            return i != -1;
        }

        /// <summary>
        /// AppIDの発行をBACに対し、要求をするAPIのURLを取得する。
        /// </summary>
        public static string RegisterAppIdUrl { get { return mAccessUrls.register_appid; } }

        /// <summary>
        /// 対象のモデルであるかを確認するAPIのURLを取得する。
        /// </summary>
        public static string SupportedDeviceListUrl { get { return mAccessUrls.support_device_url; } }

        /// <summary>
        /// モデル対応のSKU一覧を取得するAPIのURLを取得する。
        /// </summary>
        public static string GetModelSkuUrl { get { return mAccessUrls.get_sku_url; } }

        /// <summary>
        /// ペアリング用のPINを取得するAPIのURLを取得する。
        /// </summary>
        public static string GetPinCodeUrl { get { return mAccessUrls.get_pin_code; } }

        /// <summary>
        /// ペアリング済みプリンタの一覧を取得するAPIのURLを取得する。
        /// </summary>
        public static string GetRegisteredDevicesUrl { get { return mAccessUrls.get_registered_devices; } }

        /// <summary>
        /// AppIDにプリンタをペアリングするためのAPIのURLを取得する。
        /// </summary>
        public static string RegisterDeviceUrl { get { return mAccessUrls.register_device; } }

        /// <summary>
        /// AppIDからプリンタのペアリングを削除するAPIのURLを取得する。
        /// </summary>
        public static string DeleteDeviceUrl { get { return mAccessUrls.delete_device; } }

        /// <summary>
        /// notification IDを登録するためのAPIのURLを取得する。
        /// </summary>
        public static string RegisterNotificationIdUrl { get { return mAccessUrls.register_notification_id; } }

        /// <summary>
        /// 利用可能なクーポン一覧を取得のAPIのURLを取得する。
        /// </summary>
        public static string GetAvailableCouponsUrl { get { return mAccessUrls.get_coupons; } }

        /// <summary>
        /// 利用規約同意を利用者に確認する
        /// アプリから確認した利用規約の同意の有無を取得する
        /// </summary>
        public static string GetOfferAgreeUrl { get { return mAccessUrls.get_offer_agree; } }
        /// <summary>
        /// 利用規約同意を利用者に確認する
        /// 利用規約の同意・不同意をIDとともにEBISへ送る GETによる
        /// </summary>
        public static string RegisterOfferAgreeUrl { get { return mAccessUrls.register_offer_agree; } }


        /// <summary>
        /// Get Urls obtained from the server.
        /// </summary>
        /// <returns></returns>
        public async Task<ErrorCode> GetInitialInformation()
        {
            // The value returned at the end is the status of the last server step that ran, since
            // every failing step returns early.
            var ret = ErrorCode.E00000;

            // InitialInfo is already obtained.
            if (StorageDataDao.HasAppId() && IsUrlsObtained && IsSupportedModelObtained && !this.isGetUserDevicesNeeded())
            {
                // isGetUserDevicesNeeded is false only when there is a reachability object, the
                // network is down and the device list was already read. So this shortcut is taken
                // only offline with cached data. Online, the method always continues and lets each
                // step skip itself.
                return ErrorCode.E00000;
            }

            // When the network is down, this returns E00001 before any step. Any step that has not
            // run yet is retried on the next call.
            if (mNetworkReachability != null)
            {
                if (!mNetworkReachability.IsNetworkAvailable())
                {
                    return ErrorCode.E00001;
                }
            }

            // get URLs
            if (!IsUrlsObtained)
            {
                // IsUrlsObtained becomes true only once SetAllUrls has parsed a URL list. Until
                // then, every call fetches the list again.
                ret = await this.ebisAccessUtil.GetServiceUrls();
                if (ret != ErrorCode.E00000)
                {
                    return ret;
                }
            }

            // get AppId
            if (string.IsNullOrEmpty(StorageDataDao.GetAppId()))
            {
                ret = await this.createAndSendAppIdAsync();
                // On E00022 the registration is tried exactly once more. createAndSendAppIdAsync
                // makes a new GUID on each call, so the retry sends a different ID. Any other
                // failure, or a second failure, is returned.
                if (ret == ErrorCode.E00022)
                {
                    ret = await this.createAndSendAppIdAsync();
                }
                if (ret != ErrorCode.E00000)
                {
                    return ret;
                }
            }

            // get supported model
            if (!IsSupportedModelObtained)
            {
                // This runs after the app ID step. A failure here returns early, and the stored
                // app ID is kept for the next call.
                ret = await this.ebisAccessUtil.GetSupportedModels();
                if (ret != ErrorCode.E00000)
                {
                    return ret;
                }
            }

            // get Registered Printers
            if (this.isGetUserDevicesNeeded())
            {
                // The network was checked above, so isGetUserDevicesNeeded is true here and the
                // device list is read on every call that gets this far.
                ret = await this.ebisAccessUtil.GetUserDevices(StorageDataDao.GetAppId());
                if (ret != ErrorCode.E00000)
                {
                    return ret;
                }
            }

            // get Available Coupons
            var couponMgr = new CouponManager();
            // The coupon fetch result is not checked, so a coupon failure never changes the
            // returned code.
            await couponMgr.GetCouponList(mNetworkReachability);

            // Update Offer Agreement
            if (StorageDataDao.GetAgreementInformNeeded())
            {
                // When no agreement report is pending, ret still holds E00000 from the successful
                // steps. Otherwise the result of RegisterOfferAgreements becomes the method's
                // result.
                ret = await RegisterOfferAgreements();
            }
            return ret;
        }

        #region [EBIC] 初期化処理
        /// <summary>
        /// Create AppId for this app and send AppID to server.
        /// </summary>
        /// <returns></returns>
        private async Task<ErrorCode> createAndSendAppIdAsync()
        {
            // A fresh random GUID string is made on every call, so nothing is reused between
            // attempts.
            var newAppId = Guid.NewGuid().ToString();

            // send to Server
            var ret = await this.ebisAccessUtil.RegisterAppId(newAppId);

            // If Succeed, save to SharedPreference
            if (ret == ErrorCode.E00000)
            {
                // The ID is stored only after the server accepted it. After a failure storage
                // keeps no ID, and GetInitialInformation will register again next time.
                StorageDataDao.SetAppID(newAppId);
            }
            return ret;
        }

        /// <summary>
        /// Set Obtained Urls to EBIC
        /// </summary>
        /// <param name="jsonString">Json string of Obtained Urls</param>
        /// <returns></returns>
        public static bool SetAllUrls(string jsonString)
        {
            // JsonHelper reports a parse failure in Item2 instead of throwing. In that case the
            // method returns false and leaves the URL table and IsUrlsObtained as they were.
            Tuple<JsonServiceUrlList, Exception> retJsonObj = JsonHelper.GetObjectFromJsonString<JsonServiceUrlList>(jsonString);
            if (retJsonObj.Item2 != null)
            {
                return false;
            }

            var allUrls = retJsonObj.Item1;
            // A parsed list without a urls array still counts as obtained: the flag below is set
            // and every URL stays as before.
            if (allUrls.urls != null)
            {
                foreach (var url in allUrls.urls)
                {
                    // "GetUrlList" is tested on its own and not in the else-if chain below. The
                    // chain is still evaluated for every entry. Names are compared
                    // case-sensitively.
                    if (url.name.Equals("GetUrlList"))
                    {
                        mAccessUrls.get_urls_url = url.url;
                    }
                    
                    // At most one field in this chain is set per entry. Names that match nothing
                    // are ignored, and a name that appears twice leaves the later entry's URL in
                    // place.
                    if (url.name.Equals("GetAppVersion"))
                    {
                        mAccessUrls.get_app_version = url.url;
                    }
                    else if (url.name.Equals("RegisterApplicationId"))
                    {
                        mAccessUrls.register_appid = url.url;
                    }
                    else if (url.name.Equals("SupportedDeviceList"))
                    {
                        mAccessUrls.support_device_url = url.url;
                    }
                    else if (url.name.Equals("GetSku"))
                    {
                        mAccessUrls.get_sku_url = url.url;
                    }
                    else if (url.name.Equals("GetPinCode"))
                    {
                        mAccessUrls.get_pin_code = url.url;
                    }
                    else if (url.name.Equals("GetRegisteredDevices"))
                    {
                        mAccessUrls.get_registered_devices = url.url;
                    }
                    else if (url.name.Equals("RegisterDevice"))
                    {
                        mAccessUrls.register_device = url.url;
                    }
                    else if (url.name.Equals("DeleteDevice"))
                    {
                        mAccessUrls.delete_device = url.url;
                    }
                    else if (url.name.Equals("RegisterNotificationId"))
                    {
                        mAccessUrls.register_notification_id = url.url;
                    }
                    else if (url.name.Equals("GetCoupons"))
                    {
                        mAccessUrls.get_coupons = url.url;
                    }
                    else if (url.name.Equals("GetOfferAgree"))
                    {
                        mAccessUrls.get_offer_agree = url.url;
                    }
                    else if (url.name.Equals("RegisterOfferAgree"))
                    {
                        mAccessUrls.register_offer_agree = url.url;
                    }
                }
            }
            // The flag is set even if no names matched, so GetInitialInformation will not fetch
            // the list again until ClearObtainedInfo resets it.
            IsUrlsObtained = true;
            return true;
        }

        /// <summary>
        /// Set Supported Model List to EBIC
        /// </summary>
        /// <param name="jsonString">Json string of Supported Model List</param>
        /// <returns></returns>
        public static bool SetSupportModel(string jsonString)
        {
            // A parse failure returns false and leaves the model list and IsSupportedModelObtained
            // unchanged.
            Tuple<JsonSupportedModel, Exception> retJsonObj = JsonHelper.GetObjectFromJsonString<JsonSupportedModel>(jsonString);
            if (retJsonObj.Item2 != null)
            {
                return false;
            }

            foreach (var model in retJsonObj.Item1.models)
            {
                // New models are appended to what an earlier call stored. A model already present
                // is skipped, so repeated loads do not grow the list with copies.
                if (mSupportedModel.IndexOf(model) == -1)
                {
                    mSupportedModel.Add(model);
                }
            }
            IsSupportedModelObtained = true;
            return true;
        }

        /// <summary>
        /// Get Registered Printer List once again.
        /// </summary>
        /// <returns></returns>
        public async Task<ErrorCode> GetUserDevices()
        {
            // Unlike GetInitialInformation, this always asks the server, whatever state the cache
            // is in.
            if (mNetworkReachability != null)
            {
                if (!mNetworkReachability.IsNetworkAvailable())
                {
                    return ErrorCode.E00001;
                }
            }
            return await this.ebisAccessUtil.GetUserDevices(StorageDataDao.GetAppId());
        }


        /// <summary>
        /// ネットワーク取得設定で取得するかを決める
        /// </summary>
        /// <returns></returns>
        private bool isGetUserDevicesNeeded()
        {
            // Returns false only when a reachability object exists, the network is down, and
            // PrinterDataManager already holds a device list. In every other case the list should
            // be read, including when no reachability object was given.
            if (mNetworkReachability != null)
            {
                if (!mNetworkReachability.IsNetworkAvailable() && PrinterDataManager.IsUserDevicesObtained)
                {
                    return false;
                }
            }
            return true;
        }
        
        #endregion

        #region [EBIC]
        /// <summary>
        /// Get PIN to pair common ID and printer
        /// </summary>
        /// <returns></returns>
        public async Task<Tuple<ErrorCode, string>> GetPinCode()
        {
            // When offline, the string in the returned tuple is null. Otherwise the helper's tuple
            // is passed through unchanged.
            if (mNetworkReachability != null)
            {
                if (!mNetworkReachability.IsNetworkAvailable())
                {
                    return new Tuple<ErrorCode, string>(ErrorCode.E00001, null);
                }
            }

            return await this.ebisAccessUtil.GetPINCode(StorageDataDao.GetAppId());
        }

        /// <summary>
        /// Change Notification to Subscribe to Unsubscribe.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public async Task<ErrorCode> ActivateNotification(string serialNumber)
        {
            // Registers the printer for notifications. It then re-reads the device list to find
            // the real outcome, because a wait error (see isErrorToWait) does not mean the
            // registration failed.
            System.Diagnostics.Debug.WriteLine("[AS] about to subscrive " + serialNumber);
            if (mNetworkReachability != null)
            {
                if (!mNetworkReachability.IsNetworkAvailable())
                {
                    return ErrorCode.E00001;
                }
            }
            var ret = await this.ebisAccessUtil.RegisterDevice(StorageDataDao.GetAppId(), serialNumber);

            // On a wait error the server may still finish the registration, so the method pauses
            // SUBSCRIBE_WAIT_MILLISECONDS (60 seconds) before it checks.
            if (isErrorToWait(ret))
            {
                System.Diagnostics.Debug.WriteLine("[AS] REGISTER_DEVICE_CONNECTION_ERROR " + serialNumber);
                await Task.Delay(SUBSCRIBE_WAIT_MILLISECONDS);
            }

            // to see the result
            var getRet = await this.ebisAccessUtil.GetUserDevices(StorageDataDao.GetAppId());


            // A wait error becomes success only if the re-read worked and the printer now shows as
            // notified. Otherwise the original error code is kept and returned.
            if (isErrorToWait(ret) && getRet == ErrorCode.E00000)
            {
                if (PrinterDataManager.IsNotifiedDevice(serialNumber))
                {
                    ret = ErrorCode.E00000;
                    System.Diagnostics.Debug.WriteLine("[AS] REGISTER_DEVICE_CONNECTION_ERROR b " + serialNumber);
                }
            }
            
            System.Diagnostics.Debug.WriteLine("[AS] about to subscrive result " + serialNumber + " :" + ret);
            // When the re-read failed, the local list is updated directly instead. The printer is
            // added with a notified flag that is true only if the final ret is E00000.
            if (getRet != ErrorCode.E00000)
            {
                PrinterDataManager.AddToUserRegisteredDevices(serialNumber, ret == ErrorCode.E00000);
            }
            return ret;
        }

        /// <summary>
        /// Lists the three register/delete results after which DeactivateNotification and
        /// ActivateNotification wait and then re-check the server's device list, instead of
        /// treating the call as settled.
        /// </summary>
        private bool isErrorToWait(ErrorCode ret)
        {
            return (ret == ErrorCode.E00028 || ret == ErrorCode.E00029 || ret == ErrorCode.E00030);
        }

        /// <summary>
        /// Change Notification to Subscribe to Unsubscribe.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public async Task<ErrorCode> DeactivateNotification(string serialNumber)
        {
            // Removes the printer's notification registration. A wait error is checked against a
            // fresh device list, and any other failure is returned at once without touching local
            // state.
            System.Diagnostics.Debug.WriteLine("[AS] about to unsubscrive " + serialNumber);
            if (mNetworkReachability != null)
            {
                if (!mNetworkReachability.IsNetworkAvailable())
                {
                    return ErrorCode.E00001;
                }
            }
            var ret = await this.ebisAccessUtil.DeleteDevice(StorageDataDao.GetAppId(), serialNumber);
            
            // After a wait error, the method waits UNSUBSCRIBE_WAIT_MILLISECONDS (30 seconds) and
            // goes on to the re-read below.
            if (isErrorToWait(ret))
            {
                System.Diagnostics.Debug.WriteLine("[AS] REGISTER_DEVICE_CONNECTION_ERROR un" + serialNumber);
                await Task.Delay(UNSUBSCRIBE_WAIT_MILLISECONDS);
            }
            else if (ret != ErrorCode.E00000)
            {
                // Any failure that is not a wait error ends here, before the device list is
                // re-read.
                return ret;
            }

            // to see the result
            var getRet = await this.ebisAccessUtil.GetUserDevices(StorageDataDao.GetAppId());
            
            if (isErrorToWait(ret))
            {
                // The wait error is returned if the removal cannot be confirmed: either the
                // re-read failed or the printer still shows as notified. If the re-read shows the
                // printer gone, the method falls through and reports success.
                if (getRet != ErrorCode.E00000 || PrinterDataManager.IsNotifiedDevice(serialNumber))
                {
                    return ret;
                }
            }
            else if (ret == ErrorCode.E00000)
            {
                // After a clean delete with a failed re-read, the printer is dropped from the
                // local list so the cache matches the server.
                if (getRet != ErrorCode.E00000)
                {
                    PrinterDataManager.RemoveFromUserRegisteredDevices(serialNumber);
                }
            }
            
            System.Diagnostics.Debug.WriteLine("[-AS] about to unsubscrive result " + serialNumber + " :" + ret);
            var mi = PrinterDataManager.GetMachineInformation(serialNumber);
            // This is reached on every success path. A machine whose BocConnectStatus is 2 is set
            // back to 1, and other values are left unchanged.
            if (mi != null && mi.BocConnectStatus == 2)
            {
                mi.BocConnectStatus = 1;
            }

            // Every path that reaches here returns success, including a wait error that the
            // re-read confirmed.
            return ErrorCode.E00000;
        }

        /// <summary>
        /// Register FCM Service notification id to Server
        /// </summary>
        /// <param name="id">Instance Id for Firebase Cloud Messaging</param>
        /// <returns></returns>
        public async Task<ErrorCode> SendNotificationId(string id)
        {
            // The app ID sent with the token comes from storage. The method does not check whether
            // one has been stored.
            if (mNetworkReachability != null)
            {
                if (!mNetworkReachability.IsNetworkAvailable())
                {
                    return ErrorCode.E00001;
                }
            }
            return await this.ebisAccessUtil.RegisterPushService(StorageDataDao.GetAppId(), id);
        }

        /// <summary>
        /// BIE cart url for the current build type
        /// </summary>
        private string BieCartUrl
        {
            // Release builds get the production cart; otherwise a QA build gets the QA cart, and
            // every other build gets the development cart.
            get
            {
                if (CommonUtils.IsReleaseVersion())
                {
                    return bie_cart_url_product;
                }
                if (CommonUtils.IsEbisVersionQA())
                {
                    return bie_cart_url_qa;
                }
                return bie_cart_url_develop;
            }
        }

        /// <summary>
        /// Get BIE cart url for adding Ink in the cart
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public async Task<Tuple<ErrorCode, string>> GetAddCartUrl(string serial, IAnalyticsService analyticsService = null)
        {
            // E00010 is returned when the serial has no machine information, before the network is
            // checked.
            var mi = PrinterDataManager.GetMachineInformation(serial);
            if (mi == null)
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);
            }

            var modelName = mi.ModelName;

            // Only the four ink colours are added, in the order magenta, cyan, yellow, black. This
            // overload never requests the drum types.
            var supplies = new List<SupplyColorTypes>();
            if (mi.Supplies.BuyInkMagenta) { supplies.Add(SupplyColorTypes.Magenta); }
            if (mi.Supplies.BuyInkCyan) { supplies.Add(SupplyColorTypes.Cyan); }
            if (mi.Supplies.BuyInkYellow) { supplies.Add(SupplyColorTypes.Yellow); }
            if (mi.Supplies.BuyInkBlack) { supplies.Add(SupplyColorTypes.Black); }

            return await this.GetAddCartUrl(serial, modelName, supplies, analyticsService);
        }
        /// <summary>
        /// Get BIE cart url for adding Ink in the cart
        /// </summary>
        
        public async Task<Tuple<ErrorCode, string>> GetAddCartUrl(string serial, string model, List<SupplyColorTypes> supplies, IAnalyticsService analyticsService = null)
        {
            // The network is checked before any URL building or SKU request, so offline calls
            // return E00001 with a null URL.
            if (mNetworkReachability != null)
            {
                if (!mNetworkReachability.IsNetworkAvailable())
                {
                    return new Tuple<ErrorCode, string>(ErrorCode.E00001, null);
                }
            }
            var countryCode = CommonUtils.GetCurrentRegion();
            var langCode = CommonUtils.GetCurrentLanguage();
            var modelNameForPortal = CommonUtils.GetModelNameLowerCaseWithoutSpace(model);
            string utmCampaign;
            // The campaign value comes from how the app was started. An Ink notification gives
            // "supply", a Coupon notification gives "promo", and anything else gives "no-event".
            if (NotificationTimeManager.IsStartFromNotification())
            {
                switch (NotificationTimeManager.CurrentNotificationType)
                {
                    case NotificationTimeManager.NotificationType.Ink:
                        utmCampaign = ServiceDataManager.UtmCampaignInkNotification;
                        break;
                    case NotificationTimeManager.NotificationType.Coupon:
                        utmCampaign = ServiceDataManager.UtmCampaignCouponNotification;
                        break;
                    default:
                        utmCampaign = ServiceDataManager.UtmCampaignNoEvent;
                        break;
                }
            }
            else
            {
                utmCampaign = ServiceDataManager.UtmCampaignNoEvent;
            }
            // This is the base cart URL without SKUs. The model goes in twice: raw as model, and
            // in its portal form as utm_content.
            var url = string.Format(AddCartUrlFormat, BieCartUrl, model, countryCode, langCode, serial,
                                    ServiceDataManager.UtmSource, ServiceDataManager.UtmMedium, utmCampaign, modelNameForPortal);

            // The SKU list is fetched per model. Any failure is passed back as the result code,
            // with a null URL.
            var retj = await this.ebisAccessUtil.GetModelSKUList(model);

            if (retj.Item1 != ErrorCode.E00000)
            {
                return new Tuple<ErrorCode, string>(retj.Item1, null);
            }
            var jsonObj = JsonHelper.GetObjectFromJsonString<JsonModelSkuList>(retj.Item2);
            // A parse error, or JSON that parsed to null, is reported as E00010.
            if (jsonObj.Item2 != null || jsonObj.Item1 == null)
            {
                return new Tuple<ErrorCode, string>(ErrorCode.E00010, null);
            }
            var addUrl = string.Empty;
            // An "&sku=" pair is appended for each requested supply that has a non-empty SKU, in
            // the order of the supplies list. For example, [Cyan, Black] with cyan "C1" and an
            // empty black gives "&sku=C1". Supply types not named in the switch add nothing.
            foreach (var color in supplies)
            {
                var productCode = string.Empty;
                switch (color)
                {
                    case SupplyColorTypes.Magenta:
                        productCode = jsonObj.Item1.magenta;
                        break;
                    case SupplyColorTypes.Cyan:
                        productCode = jsonObj.Item1.cyan;
                        break;
                    case SupplyColorTypes.Yellow:
                        productCode = jsonObj.Item1.yellow;
                        break;
                    case SupplyColorTypes.Black:
                        productCode = jsonObj.Item1.black;
                        break;
                    case SupplyColorTypes.DrumMagenta:
                        productCode = jsonObj.Item1.drumMagenta;
                        break;
                    case SupplyColorTypes.DrumCyan:
                        productCode = jsonObj.Item1.drumCyan;
                        break;
                    case SupplyColorTypes.DrumYellow:
                        productCode = jsonObj.Item1.drumYellow;
                        break;
                    case SupplyColorTypes.DrumBlack:
                        productCode = jsonObj.Item1.drumBlack;
                        break;
                }
                if (!string.IsNullOrEmpty(productCode))
                {
                    addUrl += "&sku=" + productCode;
                }
            }
            // The basket click is logged only on this success path, after the SKU list was
            // obtained and only if an analytics service was passed in.
            if (analyticsService != null)
            {
                analyticsService.LogEvent(AnalyticsServiceBase.EventId_BasketClick, getAnalyticsBasketParam(serial));
            }

            // The base URL and the SKU suffix are encoded together as one string after all parts
            // are joined.
            var retUrl = CommonUtils.GetEncodedUrl(url + addUrl);

            // retj.Item1 is E00000 at this point, so success is always reported together with the
            // URL.
            return new Tuple<ErrorCode, string>(retj.Item1, retUrl);
        }

        private Dictionary<string, object> getAnalyticsBasketParam(string sn)
        {
            // Builds the parameter map for the basket-click event. When there is no machine
            // information or supply data for the serial, the map is returned empty.
            Dictionary<string, object> ret = new Dictionary<string, object>();

            var mi = PrinterDataManager.GetMachineInformation(sn);
            if (mi == null || mi.Supplies == null)
            {
                return ret;
            }


            ret.Add(AnalyticsServiceBase.ParamId_Model, mi.ModelName);

            // The supply source is decided in this order: a known IP address means local, a
            // notified device means the service, and anything else means unavailable.
            if (!string.IsNullOrEmpty(mi.IPAddress))
            {
                ret.Add(AnalyticsServiceBase.ParamId_SupplySource, AnalyticsServiceBase.SupplySource_Local);
            }
            else if (PrinterDataManager.IsNotifiedDevice(sn))
            {
                ret.Add(AnalyticsServiceBase.ParamId_SupplySource, AnalyticsServiceBase.SupplySource_Ebis);
            }
            else
            {
                // With no source of supply data, the event carries only the model and the source.
                // The ink statuses, coupon and version are left out.
                ret.Add(AnalyticsServiceBase.ParamId_SupplySource, AnalyticsServiceBase.SupplySource_Unavailable);
                return ret;
            }

            // Each colour reports not-low only for InkStatus.Normal. Every other status counts as
            // low.
            ret.Add(AnalyticsServiceBase.ParamId_Status_Black,
                        mi.Supplies.StatusBlack == InkStatus.Normal ?
                            AnalyticsServiceBase.StatusColor_NotLow :
                            AnalyticsServiceBase.StatusColor_Low);
            ret.Add(AnalyticsServiceBase.ParamId_Status_Magenta,
                mi.Supplies.StatusMagenta == InkStatus.Normal ?
                    AnalyticsServiceBase.StatusColor_NotLow :
                    AnalyticsServiceBase.StatusColor_Low);
            ret.Add(AnalyticsServiceBase.ParamId_Status_Cyan,
                mi.Supplies.StatusCyan == InkStatus.Normal ?
                    AnalyticsServiceBase.StatusColor_NotLow :
                    AnalyticsServiceBase.StatusColor_Low);
            ret.Add(AnalyticsServiceBase.ParamId_Status_Yellow,
                mi.Supplies.StatusYellow == InkStatus.Normal ?
                    AnalyticsServiceBase.StatusColor_NotLow :
                    AnalyticsServiceBase.StatusColor_Low);

            // Records where the coupon was copied from. Any value not listed, like NotCopied, is
            // reported as not copied.
            switch (CouponManager.CouponCopied)
            {
                case CouponManager.CouponCopiedFrom.InkNotification:
                    ret.Add(AnalyticsServiceBase.ParamId_CopyCoupon, AnalyticsServiceBase.CopiedFromInkNotification);
                    break;
                case CouponManager.CouponCopiedFrom.CouponNotification:
                    ret.Add(AnalyticsServiceBase.ParamId_CopyCoupon, AnalyticsServiceBase.CopiedFromCouponNotification);
                    break;
                case CouponManager.CouponCopiedFrom.Normal:
                    ret.Add(AnalyticsServiceBase.ParamId_CopyCoupon, AnalyticsServiceBase.CopiedNormally);
                    break;
                case CouponManager.CouponCopiedFrom.NotCopied:
                    ret.Add(AnalyticsServiceBase.ParamId_CopyCoupon, AnalyticsServiceBase.NotCopied);
                    break;
                default:
                    ret.Add(AnalyticsServiceBase.ParamId_CopyCoupon, AnalyticsServiceBase.NotCopied);
                    break;
            }

            // The app version is added last and only on the path where the supply data was
            // available.
            ret.Add(AnalyticsServiceBase.ParamId_App_Version, CommonUtils.GetAppVersionString());

            return ret;
        }

        /// <summary>
        /// Get Offer agreement from the EBIS
        /// </summary>
        /// <returns></returns>
        public async Task<ErrorCode> GetOfferAgreements()
        {
            if (mNetworkReachability != null)
            {
                if (!mNetworkReachability.IsNetworkAvailable())
                {
                    return ErrorCode.E00001;
                }
            }

            // Reads the consent state the server holds for the stored app ID. Server failures are
            // returned unchanged.
            var retj = await this.ebisAccessUtil.GetOfferAgree(StorageDataDao.GetAppId());

            if (retj.Item1 != ErrorCode.E00000)
            {
                return retj.Item1;
            }

            // to Error
            var jsonObj = JsonHelper.GetObjectFromJsonString<JsonServerAllAgreements>(retj.Item2);
            // A parse failure maps to E00010 and stores nothing.
            if (jsonObj.Item2 != null)
            {
                return ErrorCode.E00010;
            }

            // A null or empty agreements array stores nothing and still returns E00000.
            if (jsonObj.Item1 != null && jsonObj.Item1.agreements != null && jsonObj.Item1.agreements.Length != 0)
            {
                foreach (var agreement in jsonObj.Item1.agreements)
                {
                    // Every entry is stored under push_notification, whatever its offer_type says.
                    // The third argument passed to SetAgreementValue is false for every entry.
                    var type = AgreementTypes.push_notification;

                    StorageDataDao.SetAgreementValue(type, agreement.agreed, false);
                }
            }

            return ErrorCode.E00000;
        }

        /// <summary>
        /// アプリケーション内でユーザーに同意を求めた業務委託先との入力データを共有するための利用規約などの同意結果がすでにストレージに反映されていると仮定して、ストレージの同意結果をEBISで規定した型式で保存する。
        /// 業務委託先の配信を許可しない意向を確認した場合はfalseとして確定し、エンドユーザーが拒否した事をサーバーにも送信する。
        /// </summary>
        /// <returns></returns>
        public async Task<ErrorCode> RegisterOfferAgreements()
        {
            if (mNetworkReachability != null)
            {
                if (!mNetworkReachability.IsNetworkAvailable())
                {
                    return ErrorCode.E00001;
                }
            }

            var agreementList = new JsonServerAllAgreements();
            // The array holds one slot per AgreementTypes member. The loop below fills the slots
            // in enum order, so index i stays in step with the values.
            var typeCount = Enum.GetNames(typeof(AgreementTypes)).Length;
            var agreementArray = new JsonServerAgreement[typeCount];

            var i = 0;

            foreach (AgreementTypes type in Enum.GetValues(typeof(AgreementTypes)))
            {
                // offer_type is the enum member's name and agreed is the new value held in storage
                // for that type. Each request therefore reports every consent type, not only the
                // ones that changed.
                var a = new JsonServerAgreement() { offer_type = type.ToString(), agreed = StorageDataDao.GetNewAgreementValue(type) };
                agreementArray[i] = a;
                i++;
            }

            agreementList.agreements = agreementArray;
            var retJson = JsonHelper.GetJsonStringFromObject(agreementList);

            // A serialization failure is reported as E00010 before anything is sent.
            if (retJson.Item2 != null)
            {
                return ErrorCode.E00010;
            }

            var ret = await this.ebisAccessUtil.RegisterOfferAgree(StorageDataDao.GetAppId(), retJson.Item1);
            if (ret != ErrorCode.E00000)
            {
                return ret;
            }

            // The agreement is marked as informed only after the server accepted the report. After
            // a failure the flag stays as it was, so a later GetInitialInformation can send the
            // report again.
            StorageDataDao.SetAgreementInformed(true);
            return ErrorCode.E00000;
        }
        #endregion

        #region for Test
        /// <summary>
        /// Clear Saved URL just for test.
        /// </summary>
        public static void ClearObtainedInfo(object sender)
        {
            // The reset runs only when the sender's type name contains "Test_ServiceDataManager";
            // any other caller changes nothing. It clears the static URL table, the model list and
            // both flags, but not the stored app ID.
            var clsName = sender.GetType().Name;
            if (clsName.Contains("Test_ServiceDataManager"))
            {
                mAccessUrls.ClearUrls();
                mSupportedModel.Clear();
                IsSupportedModelObtained = false;
                IsUrlsObtained = false;
            }
        }
        #endregion
    }

    /// <summary>
    /// for url list
    /// </summary>
    public class JsonServiceUrlList
    {
        /// <summary>
        /// SetAllUrls deserializes the URL list into this shape and reads each entry's name and
        /// url.
        /// </summary>
        public JsonNameUrl[] urls { get; set; }
    }

    /// <summary>
    /// for url name and url pair
    /// </summary>
    public class JsonNameUrl
    {
        public string name { get; set; }
        public string url { get; set; }
    }

    public class JsonRegisterId
    {
        public string id { get; set; }
        public string country { get; set; }
        public string language { get; set; }
    }

    public class JsonSupportedModel
    {
        public string[] models { get; set; }
    }

    /// <summary>
    /// GetAddCartUrl reads one SKU per supply type from here. A null or empty value means no SKU is
    /// added for that type.
    /// </summary>
    public class JsonModelSkuList
    {
        public string black { get; set; }
        public string cyan { get; set; }
        public string magenta { get; set; }
        public string yellow { get; set; }
        public string drumBlack { get; set; }
        public string drumCyan { get; set; }
        public string drumMagenta { get; set; }
        public string drumYellow { get; set; }
    }

    public class JsonRequestPincode
    {
        public string country { get; set; }
        public string language { get; set; }
    }

    public class JsonResPincode
    {
        public string pin { get; set; }
    }

    public class JsonActivateNotify
    {
        public string sn { get; set; }
    }

    public class JsonRegisterPush
    {
        public string token { get; set; }
        public string os_type { get; set; }
        public string country { get; set; }
        public string language { get; set; }
    }

    public class JsonCouponsList
    {
        public JsonCouponInfo[] coupons { get; set; }
    }

    public class JsonCouponInfo
    {
        public string couponCode { get; set; }
        public string title { get; set; }
        public string body { get; set; }
        // Unixtime format
        public long startTime { get; set; }
        // Unixtime format
        public long endTime { get; set; }
        public string country { get; set; }
        /// <summary>
        /// GetCouponList may read this field, but no code in this file does.
        /// </summary>
        public int ratio { get; set; }
    }

    public class JsonServerAllAgreements 
    {
        public JsonServerAgreement[] agreements { get; set; }
    }

    public class JsonServerAgreement
    {
        /// <summary>
        /// EBISの「同意対象項目」に規定されたキー値
        /// </summary>
        public string offer_type { get; set; }
        /// <summary>
        /// GetOfferAgreements reads this flag from the server, and RegisterOfferAgreements fills it
        /// from storage for each type.
        /// </summary>
        public bool agreed { get; set; }

    }
}

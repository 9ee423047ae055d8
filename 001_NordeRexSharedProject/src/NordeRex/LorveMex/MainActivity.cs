/*
 * Home screen and launcher. OnCreate redirects to LicenseAgreementActivity and finishes while no
 * agreement is stored. Otherwise it builds the list, discount and search controls, opens
 * GuidanceActivity while the guide is not marked shown, and opens the discount dialog when
 * launched from a coupon notification. Once both steps are done, each OnResume runs refresh.
 * refresh does the version check (E00023 stops everything), then loads the server's initial data
 * and the notification token, then calls searchDevices. searchDevices loads the held devices,
 * searches, applies SNMP and registration data, saves, and fetches printer images. The row adapter
 * reads PrinterDataManager's static data by position, and its ink check boxes write the chosen
 * colours back into each device's Supplies.
 */
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Firebase.Iid;

using NordeRex.LorveMex.Services;

using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using NordeRexSharedProject.Services;
using StringResources = NordeRex.Resources.Strings.Resources;

namespace NordeRex.LorveMex
{
    /// <summary>
    /// ホーム画面. The launcher: sends the user to the licence and the guide until both are done,
    /// then on each resume checks the app version, the server data and searches the printers.
    /// </summary>
    [Activity(MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : BaseActivity
    {
        private PrinterDataManager mPrinterManager;
        private ServiceDataManager mServiceManager;
        private DeviceAdapter mDeviceAdapter;
        private Button mDiscountButton;
        private LinearLayout mSearchingLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Init runs before the first event, so collection already follows the stored analytics
            // agreement when the launch is logged.
            AnalyticsService.Instance.Init();
            AnalyticsService.Instance.LogEventWithVersion(AnalyticsServiceBase.EventId_App_Launch);

            // Eulaを同意していない場合はライセンス画面を表示して終了する
            if (!StorageDataDao.GetEulaAgree())
            {
                // Finish does not end this method, so the return keeps the layout and managers
                // from being built. OnResume guards on the same flag because mDeviceAdapter stays
                // null on this path.
                StartActivity(new Intent(this, typeof(LicenseAgreementActivity)));
                Finish();
                return;
            }

            SetContentView(Resource.Layout.ActivityMain);

            // Both managers are created once per activity. The device data is read through static
            // PrinterDataManager members, which MachineListFragment reads as well.
            mServiceManager = new ServiceDataManager(NetworkReachabilityService.Instance);
            mPrinterManager = new PrinterDataManager(NetworkReachabilityService.Instance, new DeviceAccessUtil(NetworkReachabilityService.Instance), AnalyticsService.Instance);

            ListView listView = FindViewById<ListView>(Resource.Id.Main_ListView);
            mDeviceAdapter = new DeviceAdapter(this);
            listView.Adapter = mDeviceAdapter;

            mDiscountButton = FindViewById<Button>(Resource.Id.Main_DiscountButton);
            mDiscountButton.Text = StringResources.RS_DISCOUNT_TITLE;
            mDiscountButton.Click += delegate
            {
                // Uses whatever GetTopCoupon returns at click time; updateDiscountRow keeps the
                // button visible only while that value is non-empty.
                CopyDiscountCodeDialog.ShowDialog(SupportFragmentManager, CouponManager.GetTopCoupon());
            };

            Button informationButton = FindViewById<Button>(Resource.Id.Main_InformationButton);
            informationButton.Text = StringResources.RS_INFORMATION;
            informationButton.Click += delegate
            {
                StartActivity(new Intent(this, typeof(InformationActivity)));
            };

            // 検索中表示. Cancel stops the search; the search task still ends and refreshes the rows.
            mSearchingLayout = FindViewById<LinearLayout>(Resource.Id.Main_SearchingLayout);
            mSearchingLayout.Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.Main_SearchingText).Text = StringResources.RS_SEARCHING_PRINTER;
            Button cancelButton = FindViewById<Button>(Resource.Id.Main_SearchCancelButton);
            cancelButton.Text = StringResources.RS_CANCEL;
            cancelButton.Click += delegate
            {
                AnalyticsService.Instance.LogEventWithVersion(AnalyticsServiceBase.EventId_Searching_Cancel_Click);
                mPrinterManager.StopSearchDevice(MachineSearchService.Instance);
                mSearchingLayout.Visibility = ViewStates.Gone;
            };

            // '接続ガイダンス'を表示していない場合はガイダンス画面を表示する
            if (!StorageDataDao.GetGuidanceShown())
            {
                // Unlike the licence case there is no Finish here: MainActivity stays beneath the
                // guide, and its OnResume skips the refresh until GetGuidanceShown is true.
                StartActivity(new Intent(this, typeof(GuidanceActivity)));
            }

            // クーポン通知から起動された場合は割引コードダイアログを表示する
            if (EBFirebaseMessagingService.NOTIFICATION_TYPE_COUPON.Equals(Intent.GetStringExtra(EBFirebaseMessagingService.KEY_LOCAL_NOTIFICATION_TYPE))
                && !string.IsNullOrEmpty(CouponManager.GetTopCoupon()))
            {
                CopyDiscountCodeDialog.ShowDialog(SupportFragmentManager, CouponManager.GetTopCoupon());
            }
        }

        /// <summary>
        /// Does nothing until the licence is agreed and the guide shown; then refreshes every time.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            // Both checks are needed: after the licence redirect, OnCreate returned before
            // mDeviceAdapter was set, and while the guide is pending no refresh runs.
            if (!StorageDataDao.GetEulaAgree() || !StorageDataDao.GetGuidanceShown())
            {
                return;
            }
            // The devices may have changed on another screen while this one was hidden.
            mDeviceAdapter.NotifyDataSetChanged();
            // Sets the discount row from the coupon held now; refresh sets it again after
            // GetInitialInformation completes.
            updateDiscountRow();
            // Not awaited, so OnResume returns while the version check, the server calls and the
            // search continue.
            refresh();
        }

        /// <summary>
        /// バージョン確認, サーバ情報取得の後, プリンタを検索する
        /// </summary>
        private async Task refresh()
        {
            // The version check comes first. Only E00023 ends the refresh; any other error is
            // shown and the refresh continues.
            var versionError = await new AppVersionManager(NetworkReachabilityService.Instance).CheckAppVersion();
            // An unsupported version goes no further; its button opens the app's store page.
            if (versionError == ErrorCode.E00023)
            {
                MessageDialogService.ShowUpdateError(this, (o, e) =>
                {
                    // The market: URI built with the package name opens this app's store page.
                    CommonService.ShowURL(this, "market://details?id=" + PackageName);
                });
                return;
            }
            if (versionError != ErrorCode.E00000)
            {
                MessageDialogService.ShowSimpleError(this, versionError);
            }

            // The results of these two calls are not checked; the refresh goes on to the search
            // whatever they return.
            await mServiceManager.GetInitialInformation();
            await mServiceManager.SendNotificationId(FirebaseInstanceId.Instance.Token);
            updateDiscountRow();

            await searchDevices();
        }

        /// <summary>
        /// 保存済みのプリンタを読み込み, 検索結果と登録情報を反映して保存する
        /// </summary>
        private async Task searchDevices()
        {
            // The saved devices are loaded before the search. After the search, SaveHoldDevices
            // runs after both update calls, so what it stores includes them, and
            // NotifyDataSetChanged comes last so the rows show the result.
            PrinterDataManager.LoadHoldDevices();
            mSearchingLayout.Visibility = ViewStates.Visible;
            var result = await mPrinterManager.SearchDevice(MachineSearchService.Instance);
            // Hidden again whether the search finished or was cancelled.
            mSearchingLayout.Visibility = ViewStates.Gone;

            PrinterDataManager.UpdateSnmpDevice();
            PrinterDataManager.UpdateRegisteredInfo();
            PrinterDataManager.SaveHoldDevices();
            mDeviceAdapter.NotifyDataSetChanged();

            // Wi-Fi未接続の場合はエラーを表示する
            if (result == ErrorCode.E00003)
            {
                MessageDialogService.ShowSimpleError(this, result);
                return;
            }

            // プリンタが見つからない場合は再検索を促す
            if (PrinterDataManager.NumberOfDisplayDevices == 0)
            {
                MessageDialogService.ShowMessage(this, StringResources.NO_MOACHINE_TITLE, StringResources.NO_MOACHINE_MESSAGE, StringResources.BUTTON_TITLE_RESEARCH, (o, e) =>
                {
                    AnalyticsService.Instance.LogEventWithVersion(AnalyticsServiceBase.EventId_NoDevice_Retry_Click);
                    searchDevices();
                });
                return;
            }

            // Images are fetched one device at a time, each awaited before the next one starts.
            foreach (var serial in PrinterDataManager.SerialNumberOfDisplayDevices)
            {
                await mPrinterManager.GetPrinterImageOnline(serial);
            }
        }

        /// <summary>
        /// The discount row shows while a started coupon is held.
        /// </summary>
        private void updateDiscountRow()
        {
            mDiscountButton.Visibility = string.IsNullOrEmpty(CouponManager.GetTopCoupon()) ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// 選択したインクをカートに入れるURLをブラウザで開く
        /// </summary>
        private async Task addToBasket(string serial)
        {
            // result is a pair: Item1 holds the error code and Item2 the cart URL, which is opened
            // only when Item1 is E00000.
            var result = await mServiceManager.GetAddCartUrl(serial, AnalyticsService.Instance);
            if (result.Item1 != ErrorCode.E00000)
            {
                MessageDialogService.ShowSimpleError(this, result.Item1);
                return;
            }
            CommonService.ShowURL(this, result.Item2);
        }

        /// <summary>
        /// BOC状態を取得し, 登録可能であればBOC登録ダイアログを表示する
        /// </summary>
        private async Task showSupplyNotification(string serial)
        {
            // The individual info call is awaited before IsDeviceRegisterable is asked. Its own
            // result is not checked; the registerable check decides what happens next.
            await mPrinterManager.GetIndividualInfo(serial);
            var error = PrinterDataManager.IsDeviceRegisterable(serial);
            if (error != ErrorCode.E00000)
            {
                MessageDialogService.ShowSimpleError(this, error);
                return;
            }
            // The callback refreshes the rows after the dialog reports back; its argument is not
            // used.
            BocRegisterDialog.ShowDialog(SupportFragmentManager, serial, (s) =>
            {
                mDeviceAdapter.NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// A row per shown device, read from PrinterDataManager each time a row binds.
        /// </summary>
        private class DeviceAdapter : BaseAdapter
        {
            private MainActivity mActivity;
            private LayoutInflater mInflater;

            public DeviceAdapter(MainActivity activity)
            {
                mActivity = activity;
                mInflater = activity.LayoutInflater;
            }

            public override int Count
            {
                // Uses NumberOfDisplayDevices, not the full list that MachineListFragment counts,
                // so only shown devices get rows; GetView reads by the same position.
                get { return PrinterDataManager.NumberOfDisplayDevices; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                DeviceViewHolder holder;
                if (convertView == null)
                {
                    holder = new DeviceViewHolder();
                    convertView = mInflater.Inflate(Resource.Layout.MainDeviceRow, null);
                    holder.textModelName = convertView.FindViewById<TextView>(Resource.Id.Main_ModelNameText);
                    holder.checkBlack = convertView.FindViewById<CheckBox>(Resource.Id.Main_BlackCheckBox);
                    holder.checkCyan = convertView.FindViewById<CheckBox>(Resource.Id.Main_CyanCheckBox);
                    holder.checkMagenta = convertView.FindViewById<CheckBox>(Resource.Id.Main_MagentaCheckBox);
                    holder.checkYellow = convertView.FindViewById<CheckBox>(Resource.Id.Main_YellowCheckBox);
                    holder.textLastUpdate = convertView.FindViewById<TextView>(Resource.Id.Main_LastUpdateText);
                    Button basketButton = convertView.FindViewById<Button>(Resource.Id.Main_BasketButton);
                    basketButton.Text = StringResources.RS_ADD_TO_BASKET;
                    Button notificationButton = convertView.FindViewById<Button>(Resource.Id.Main_SupplyNotificationButton);
                    notificationButton.Text = StringResources.RS_SUPPLY_NOTIFICATION;

                    // Handlers are added once per view and act on the device the view shows now.
                    holder.checkBlack.CheckedChange += (o, e) => { holder.item.Supplies.BuyInkBlack = holder.checkBlack.Checked; };
                    holder.checkCyan.CheckedChange += (o, e) => { holder.item.Supplies.BuyInkCyan = holder.checkCyan.Checked; };
                    holder.checkMagenta.CheckedChange += (o, e) => { holder.item.Supplies.BuyInkMagenta = holder.checkMagenta.Checked; };
                    holder.checkYellow.CheckedChange += (o, e) => { holder.item.Supplies.BuyInkYellow = holder.checkYellow.Checked; };
                    basketButton.Click += (o, e) => { mActivity.addToBasket(holder.item.DeviceSerialNumber); };
                    notificationButton.Click += (o, e) => { mActivity.showSupplyNotification(holder.item.DeviceSerialNumber); };
                    convertView.Tag = holder;
                }
                else
                {
                    holder = convertView.Tag as DeviceViewHolder;
                }

                // The item is set first, so the CheckedChange raised by binding writes its own value.
                holder.item = PrinterDataManager.GetMachineInformation(position);
                var supplies = holder.item.Supplies;
                holder.textModelName.Text = holder.item.ModelName;
                // With RS_BLACK as the label and VolumeBlack 80, the text reads the label, a
                // space, then 80%. The volume is joined as it is, with no range check.
                holder.checkBlack.Text = StringResources.RS_BLACK + " " + supplies.VolumeBlack + "%";
                holder.checkBlack.Checked = supplies.BuyInkBlack;
                holder.checkCyan.Text = StringResources.RS_CYAN + " " + supplies.VolumeCyan + "%";
                holder.checkCyan.Checked = supplies.BuyInkCyan;
                holder.checkMagenta.Text = StringResources.RS_MAGENTA + " " + supplies.VolumeMagenta + "%";
                holder.checkMagenta.Checked = supplies.BuyInkMagenta;
                holder.checkYellow.Text = StringResources.RS_YELLOW + " " + supplies.VolumeYellow + "%";
                holder.checkYellow.Checked = supplies.BuyInkYellow;
                // モノクロ機はブラックのみ表示する
                var colorState = supplies.Mono == true ? ViewStates.Gone : ViewStates.Visible;
                holder.checkCyan.Visibility = colorState;
                holder.checkMagenta.Visibility = colorState;
                holder.checkYellow.Visibility = colorState;
                holder.textLastUpdate.Text = StringResources.RS_LAST_UPDATE + " : " + CommonUtils.GetUpdateTimeString(holder.item.LastUpdateTime);

                return convertView;
            }

            private class DeviceViewHolder : Java.Lang.Object
            {
                /// <summary>
                /// The device bound now; every handler added at inflation reads this field when its
                /// event fires.
                /// </summary>
                public MachineInformation item;
                public TextView textModelName;
                public CheckBox checkBlack;
                public CheckBox checkCyan;
                public CheckBox checkMagenta;
                public CheckBox checkYellow;
                public TextView textLastUpdate;
            }
        }
    }
}

/*
 * Handles a tap on a local push notification. It reads the notification payload and type from the
 * intent extras and drops the launch if the payload does not parse. For the ink and coupon types
 * it logs an analytics event and updates the notification time, and for the coupon type it also
 * saves the coupon. It then finishes without opening anything if one of the app's dialogs is on
 * screen. Otherwise it starts MainActivity with the same four extras, or with none when the intent
 * had no extras.
 */
using Firebase;
using Firebase.Analytics;
using Firebase.Iid;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using NordeRexSharedProject;
using Android.Widget;
using System.Collections.Generic;
using NordeRex.LorveMex.Services;
using NordeRex.Resources;
using NordeRexSharedProject.Services;

namespace NordeRex.LorveMex
{
    /// <summary>
    /// 通知アクティビティ
    /// </summary>
    [Activity(
        Theme="@style/AppSplashTheme",
        NoHistory = true,
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTask)]
    public class NotificationActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Initialised first, so analytics is ready for the events logged below.
            AnalyticsService.Instance.Init();

            base.OnCreate(savedInstanceState);

            // These empty values matter only on the path with no extras, where they are not
            // forwarded.
            string json = "";
            // アウトパット用初期値設定
            string notificationType = "";
            string notificationTitle = "";
            string notificationMessage = "";

            if (Intent.Extras != null)
            {
                json = Intent.GetStringExtra(EBFirebaseMessagingService.KEY_LOCAL_NOTIFICATION_DATA);
                notificationType = Intent.GetStringExtra(EBFirebaseMessagingService.KEY_LOCAL_NOTIFICATION_TYPE);
                notificationTitle = Intent.GetStringExtra(EBFirebaseMessagingService.KEY_LOCAL_NOTIFICATION_TITLE);
                notificationMessage = Intent.GetStringExtra(EBFirebaseMessagingService.KEY_LOCAL_NOTIFICATION_MESSAGE);

                // Item2 holds the parse error; any non-null error finishes this screen with no
                // MainActivity start.
                var jsonResult = NordeRex.Resources.JsonHelper.GetObjectFromJsonString<JsonNotificationData>(json);
                // プッシュメッセージの解析に失敗した場合は処理を抜ける
                if (jsonResult.Item2 != null)
                {
                    Finish();
                    return;
                }
                // Types other than ink and coupon log nothing and update no time, but still reach
                // MainActivity below.
                switch (notificationType)
                {
                    case EBFirebaseMessagingService.NOTIFICATION_TYPE_INK:
                        AnalyticsService.Instance.LogEvent(AnalyticsServiceBase.EventId_NotificationClick, getFirebaseSendDataInk(json));
                        NotificationTimeManager.UpdateNotificatedTime(NotificationTimeManager.NotificationType.Ink);
                        break;
                    case EBFirebaseMessagingService.NOTIFICATION_TYPE_COUPON:
                        AnalyticsService.Instance.LogEvent(AnalyticsServiceBase.EventId_CouponClick, getFirebaseSendDataCoupon(json));
                        NotificationTimeManager.UpdateNotificatedTime(NotificationTimeManager.NotificationType.Coupon);

                        // クーポン情報を登録する
                        var jsonObjCoupon = NordeRex.Resources.JsonHelper.GetObjectFromJsonString<CouponNotificationData>(json);
                        // The coupon is saved only when the payload also parses as coupon data.
                        // Its title and message come from the notification extras, not from the
                        // JSON.
                        if (jsonObjCoupon.Item2 == null && jsonObjCoupon.Item1 != null)
                        {
                            var item = jsonObjCoupon.Item1;
                            CouponManager.AddCoupon(item.couponCode, notificationTitle, notificationMessage,
                                                    item.startTime, item.endTime, item.country, item.ratio);
                        }
                        break;
                    default:
                        break;
                }
            }

            // メッセージダイアログ or BOC or 割引コードダイヤログが表示されている場合は、プッシュ通知を無視する
            if (MessageDialogService.messageDialog != null && MessageDialogService.messageDialog.IsShowing)
            {
                // The event, time and coupon above are already recorded, so a notification ignored
                // here still counts as clicked.
                Finish();
                return;
            }
            // The two other checks read static IsActive flags. Any one of the three dialogs being
            // up ends this activity without starting MainActivity.
            if (BocRegisterDialog.IsActive)
            {
                Finish();
                return;
            }

            if (CopyDiscountCodeDialog.IsActive)
            {
                Finish();
                return;
            }



            // With no extras, the main screen opens plain, as for a normal launch.
            if (Intent.Extras != null)
            {
                var intent = new Intent(this, typeof(MainActivity));
                // 引数、通知タイプを追加で渡す。
                intent.PutExtra(EBFirebaseMessagingService.KEY_LOCAL_NOTIFICATION_DATA, json);
                intent.PutExtra(EBFirebaseMessagingService.KEY_LOCAL_NOTIFICATION_TYPE, notificationType);
                intent.PutExtra(EBFirebaseMessagingService.KEY_LOCAL_NOTIFICATION_TITLE, notificationTitle);
                intent.PutExtra(EBFirebaseMessagingService.KEY_LOCAL_NOTIFICATION_MESSAGE, notificationMessage);

                StartActivity(intent);
            }
            else
            {
                var intent = new Intent(this, typeof(MainActivity));

                StartActivity(intent);
            }
        }

        /// <summary>
        /// ファイアベース送信データ取得 インク 通知 
        /// </summary>
        /// <param name="jsonBody"></param>
        /// <returns></returns>
        private Dictionary<string, object> getFirebaseSendDataInk(string jsonBody)
        {
            // Builds the event parameters from the JSON that OnCreate already parsed, parsing it
            // again as the ink-specific shape.
            var param = new Dictionary<string, object>();
            var jsonObj = NordeRex.Resources.JsonHelper.GetObjectFromJsonString<InkNotificationData>(jsonBody);
            // When the payload does not parse as ink data, the dictionary is returned empty,
            // without even the app version.
            if (jsonObj.Item2 == null && jsonObj.Item1 != null)
            {
                // Each colour maps the string "0" to the low status and any other value, null
                // included, to not-low. For example, magenta "0" and cyan "2" give low and
                // not-low.
                param.Add(AnalyticsServiceBase.ParamId_Model, jsonObj.Item1.modelName); // プリンター型番 
                param.Add(AnalyticsServiceBase.ParamId_Status_Magenta, jsonObj.Item1.magenta == "0" ? AnalyticsServiceBase.StatusColor_Low : AnalyticsServiceBase.StatusColor_NotLow); // マゼンタのインク状態
                param.Add(AnalyticsServiceBase.ParamId_Status_Cyan, jsonObj.Item1.cyan == "0" ? AnalyticsServiceBase.StatusColor_Low : AnalyticsServiceBase.StatusColor_NotLow); // シアンのインク状態
                param.Add(AnalyticsServiceBase.ParamId_Status_Yellow, jsonObj.Item1.yellow == "0" ? AnalyticsServiceBase.StatusColor_Low : AnalyticsServiceBase.StatusColor_NotLow); // 黄色のインク状態
                param.Add(AnalyticsServiceBase.ParamId_Status_Black, jsonObj.Item1.black == "0" ? AnalyticsServiceBase.StatusColor_Low : AnalyticsServiceBase.StatusColor_NotLow); // 黒のインク状態
                param.Add(AnalyticsServiceBase.ParamId_App_Version, CommonUtils.GetAppVersionString()); // アプリのバージョン
            }
            return param;
        }

        /// <summary>
        /// ファイヤベースデータ取得クーポン通知
        /// </summary>
        /// <param name="jsonBody"></param>
        /// <returns></returns>
        private Dictionary<string, object> getFirebaseSendDataCoupon(string jsonBody)
        {
            var param = new Dictionary<string, object>();
            var jsonObj = NordeRex.Resources.JsonHelper.GetObjectFromJsonString<CouponNotificationData>(jsonBody);
            if (jsonObj.Item2 == null && jsonObj.Item1 != null)
            {
                param.Add(AnalyticsServiceBase.ParamId_CouponId, jsonObj.Item1.couponCode); // クーポンコード
            }
            // Unlike the ink case, the app version is added even when the coupon payload does not
            // parse.
            param.Add(AnalyticsServiceBase.ParamId_App_Version, CommonUtils.GetAppVersionString()); // アプリのバージョン
            return param;
        }
    }
}

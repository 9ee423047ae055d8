/*
 * Turns incoming Firebase data messages into Android notifications, but only once the EULA has
 * been agreed to. The title, body and a JSON payload are read from the message data, and the
 * payload's type selects one of two notification channels; any other type, a missing title or
 * body, or a parse error drops the message. A tap on the notification opens NotificationActivity
 * with the raw payload, type, title and body as extras under the public KEY_LOCAL_* names. Before
 * API 26 a launcher badge broadcast is also sent, and ClearBadge sends the same broadcast with a
 * count of zero.
 */
using System;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Firebase.Messaging;
using NordeRex.Resources;
using NordeRexSharedProject;

namespace NordeRex.LorveMex.Services
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    class EBFirebaseMessagingService : FirebaseMessagingService
    {
        const string KEY_NOTIFICATION_TITLE = "pinpoint.notification.title";
        const string KEY_NOTIFICATION_BODY = "pinpoint.notification.body";
        const string KEY_NOTIFICATION_SILENTPUSH = "pinpoint.notification.silentPush";
        const string KEY_NOTIFICATION_OPENAPP = "pinpoint.openApp";
        const string KEY_NOTIFICATION_CUSTOM_DATA = "pinpoint.jsonBody";

        public const string NOTIFICATION_TYPE_INK = "consumablesLow";
        public const string NOTIFICATION_TYPE_COUPON = "coupon";

        public const string KEY_LOCAL_NOTIFICATION_DATA = "FromPrinter";
        public const string KEY_LOCAL_NOTIFICATION_TYPE = "NotificationType";
        public const string KEY_LOCAL_NOTIFICATION_TITLE = "NotificationTitle";
        public const string KEY_LOCAL_NOTIFICATION_MESSAGE = "NotificationMessage";

        public const string INK_CHANNEL_ID = "com.brother.norderex.lowsupply";
        public const string COUPON_CHANNEL_ID = "com.brother.norderex.coupon";

        public override void OnMessageReceived(RemoteMessage message)
        {
            // Until the EULA is agreed, every received message is dropped without a notification.
            if (StorageDataDao.GetEulaAgree())
            {
                showNotificationIfRequired(message);
            }
        }

        void showNotificationIfRequired(RemoteMessage message)
        {
            String title = "", message_body = "";
            // TryGetValue sets the out variable to null when the key is absent, replacing the ""
            // it started with, so the IsNullOrEmpty check below covers both a missing and an empty
            // value.
            message.Data.TryGetValue(KEY_NOTIFICATION_TITLE, out title);
            message.Data.TryGetValue(KEY_NOTIFICATION_BODY, out message_body);

            if (String.IsNullOrEmpty(title) || String.IsNullOrEmpty(message_body))
            {
                return;
            }

            String openApp = "";
            message.Data.TryGetValue(KEY_NOTIFICATION_OPENAPP, out openApp);

            String silentPush = "";
            message.Data.TryGetValue(KEY_NOTIFICATION_SILENTPUSH, out silentPush);

            String customData = "";
            message.Data.TryGetValue(KEY_NOTIFICATION_CUSTOM_DATA, out customData);

            // Item2 carries the parse error and Item1 the parsed object, so Item1 is only read
            // after Item2 has been checked.
            var jsonResult = JsonHelper.GetObjectFromJsonString<JsonNotificationData>(customData);
            if (jsonResult.Item2 != null)
            {
                return;
            }

            var notificationChannelId = "";

            // Only the two known types map to a channel; for an unknown or null type, the default
            // branch returns without posting anything.
            switch (jsonResult.Item1.type) {
                case NOTIFICATION_TYPE_INK:
                    notificationChannelId = INK_CHANNEL_ID;
                    break;
                case NOTIFICATION_TYPE_COUPON:
                    notificationChannelId = COUPON_CHANNEL_ID;
                    break;
                default:
                    return;
            }

            // The extras use the public constants so that the receiving activity can read them
            // back under the same keys.
            Intent notificationIntent = new Intent(this, typeof(NotificationActivity));
            notificationIntent.PutExtra(KEY_LOCAL_NOTIFICATION_DATA, customData);
            notificationIntent.PutExtra(KEY_LOCAL_NOTIFICATION_TYPE, jsonResult.Item1.type);
            notificationIntent.PutExtra(KEY_LOCAL_NOTIFICATION_TITLE, title);
            notificationIntent.PutExtra(KEY_LOCAL_NOTIFICATION_MESSAGE, message_body);

            var date = DateTime.UtcNow;
            // The id is the UTC month, day, hour, minute and second as ten digits, for example
            // 03-07 14:05:09 gives "0307140509", which parses to 307140509; the largest value,
            // 1231235959, still fits in an int. Two messages in the same second get the same id,
            // so the later one replaces the earlier notification.
            var notifyId = int.Parse($"{date.Month:00}{date.Day:00}{date.Hour:00}{date.Minute:00}{date.Second:00}");
            // The same id is used as the request code; OneShot lets the pending intent be sent
            // only once.
            var pendingIntent = PendingIntent.GetActivity(this, notifyId, notificationIntent, PendingIntentFlags.OneShot);

            var notificationBuilder = new NotificationCompat.Builder(this, notificationChannelId)
                .SetSmallIcon(Resource.Drawable.ic_notification_important)
                .SetColor(ContextCompat.GetColor(this, Resource.Color.app_theme_color))
                .SetContentTitle(title)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(message_body))
                .SetContentText(message_body)
                .SetPriority(NotificationCompat.PriorityMax)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);
            
            // On API 26 and above the channel decides sound and vibration, so the builder defaults
            // and the badge broadcast are only used below it; from 26 on, SetNumber(1) passes a
            // count hint to the launcher instead.
            if ((int)Android.OS.Build.VERSION.SdkInt < 26) // Oreo
            {
                notificationBuilder.SetDefaults(NotificationCompat.DefaultAll);
                showSpecialBadge();
            }
            else
            {
                notificationBuilder.SetNumber(1);
            }

            var notificationManager = NotificationManagerCompat.From(this);
            notificationManager.Notify(notifyId, notificationBuilder.Build());
        }

        void showSpecialBadge()
        {
            var notificationManager = NotificationManagerCompat.From(this);

            // No badge is broadcast while notifications are turned off for the app.
            if (notificationManager.AreNotificationsEnabled())
            {
                showBadge(1);
            }
        }

        /// <summary>
        /// 通知アイコンを表示する
        /// 参考：http://www.codeproject.com/Tips/1073970/Android-Show-Count-as-Notification-Badge
        /// </summary>
        /// <param name="count">カウント</param>
        static void showBadge(int count)
        {
            // com.android.launcher3.Launcher
            string className = getLauncherClassName(global::Android.App.Application.Context);

            // If none of this package's launcher activities can be resolved, the broadcast is
            // skipped, because it needs a class name.
            if (string.IsNullOrEmpty(className))
            {
                return;
            }

            // Launchers that listen for this action read the count, package and class extras;
            // launchers that don't listen for it ignore the broadcast.
            Intent intent = new Intent("android.intent.action.BADGE_COUNT_UPDATE");
            intent.PutExtra("badge_count", count);
            intent.PutExtra("badge_count_package_name", Android.App.Application.Context.PackageName);
            intent.PutExtra("badge_count_class_name", className);

            Android.App.Application.Context.SendBroadcast(intent);
        }

        /// <summary>
        /// ランチャークラス名を取得する
        /// 参考：http://stackoverflow.com/questions/14584680/get-launcher-class-name-programatically-android
        /// </summary>
        /// <param name="context">コンテキスト</param>
        public static string getLauncherClassName(global::Android.Content.Context context)
        {
            Android.Content.PM.PackageManager packageManager = context.PackageManager;

            global::Android.Content.Intent intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionMain);
            intent.AddCategory(global::Android.Content.Intent.CategoryLauncher);

            // All MAIN/LAUNCHER activities on the device are listed, and the first one whose
            // application package equals ours is returned, or null if none matches.
            var resolveInfos = new System.Collections.Generic.List<Android.Content.PM.ResolveInfo>(packageManager.QueryIntentActivities(intent, 0));
            foreach (var resolveInfo in resolveInfos)
            {
                String packageName = resolveInfo.ActivityInfo.ApplicationInfo.PackageName;
                if (packageName.Equals(context.PackageName))
                {
                    return resolveInfo.ActivityInfo.Name;
                }

            }

            return null;
        }

        /// <summary>
        /// 通知アイコンを非表示にする
        /// </summary>
        public static void ClearBadge()
        {
            // A count of zero asks the launcher to remove the badge.
            showBadge(0);
        }
    }
}

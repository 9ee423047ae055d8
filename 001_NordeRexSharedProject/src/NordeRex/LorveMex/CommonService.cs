/*
 * Holds static helpers shared by screens. One opens a URL in whatever app handles a VIEW intent.
 * Two check whether companion apps are installed by asking the package manager for their launch
 * intents. One builds text in which given phrases become tappable links: each phrase found is
 * wrapped in a private span whose click delegate calls the URL opener with that phrase's URL.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Java.Lang;
using NordeRex.Resources.Strings;
using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using System;
using System.Collections.Generic;
using Object = Java.Lang.Object;

namespace NordeRex.LorveMex
{
    /// <summary>
    /// 共通画面処理.
    /// </summary>
    class CommonService
    {
        /// <summary>
        /// 待ち行列
        /// </summary>
        private static List<QueueItem> waiting_queue = new List<QueueItem>();

        /// <summary>
        /// メッセージ部分をクリックした場合、指定された処理を実行する。
        /// </summary>
        private class MyClickableSpan : ClickableSpan
        {
            public Action<View> Click;
            public override void OnClick(View widget)
            {
                if (Click != null)
                {
                    Click(widget);
                }
            }
        }

        /// <summary>
        /// URL を表示させるのにブラウザに遷移
        /// </summary>
        /// <param name="context">呼び出し元.</param>
        /// <param name="urlText">表示させたいURL文字列.</param>
        public static void ShowURL(Context context, string urlText)
        {
            // The string is parsed as is. On Android, StartActivity throws
            // ActivityNotFoundException if no installed app handles the resulting VIEW intent.
            Android.Net.Uri uri = Android.Net.Uri.Parse(urlText);
            Intent intent = new Intent(Intent.ActionView, uri);
            context.StartActivity(intent);
        }

        /// <summary>
        /// iPrint&Scan for Mobile導入確認
        /// </summary>
        /// <returns>Item1 導入Flag, Item2 導入されているIntentItem</returns>
        public static Tuple<bool, Intent> IsInstallediPS(Context context)
        {
            // A null launch intent means the package is absent or has no launcher entry. That case
            // and any exception both yield (false, null), so Item2 is non-null only when Item1 is
            // true.
            try
            {
                Intent intent = context.PackageManager.GetLaunchIntentForPackage(OtherAppInfo.IPS.PackageName);
                if (intent != null)
                {
                    return new Tuple<bool, Intent>(true, intent);
                }
                return new Tuple<bool, Intent>(false, null);
            }
            catch (System.Exception)
            {
                return new Tuple<bool, Intent>(false, null);
            }
        }

        /// <summary>
        /// サプライセンターアプリ導入確認
        /// </summary>
        /// <returns>Item1 導入Flag, Item2 導入されているIntentItem</returns>
        public static Tuple<bool, Intent> IsInstalledBSC(Context context)
        {
            // Same check as IsInstallediPS, made against the other package name.
            try
            {
                Intent intent = context.PackageManager.GetLaunchIntentForPackage(OtherAppInfo.BSC.PackageName);
                if (intent != null)
                {
                    return new Tuple<bool, Intent>(true, intent);
                }
                return new Tuple<bool, Intent>(false, null);
            }
            catch (System.Exception)
            {
                return new Tuple<bool, Intent>(false, null);
            }
        }
        /// <summary>
        /// Spannableクリック設定処理
        /// </summary>
        /// <param name="context">呼び出し元</param>
        /// <param name="message">表示させたいメッセージ文字列</param>
        /// <param name="map">設定メッセージとURL文字列Map</param>
        /// <returns></returns>
        public static SpannableString CreateSpannableString(Context context, string message, Dictionary<string, string> map)
        {
            var spannableString = new SpannableString(message);

            foreach (var item in map)
            {
                // Only the first occurrence of each key is made clickable. For example, message
                // "Read Terms" with key "Terms" gives start 5 and end 10, so characters 5 to 9
                // open the mapped URL. A key that is not found gives start -1 and is skipped.
                var url_start = 0;
                var url_end = 0;
                url_start = message.IndexOf(item.Key);
                url_end = url_start + item.Key.Length;
                if (url_start != -1)
                {
                    var clickableSpan = new MyClickableSpan();
                    // Each foreach iteration has its own item variable, so every span opens the
                    // URL of its own key.
                    clickableSpan.Click += v =>
                    {

                        ShowURL(context, item.Value);
                    };
                    // InclusiveInclusive makes the span grow over text inserted at either of its
                    // edges.
                    spannableString.SetSpan(clickableSpan, url_start, url_end, SpanTypes.InclusiveInclusive);
                }
            }
            return spannableString;
        }



        /// <summary>
        /// メンバクラス  待ち行列の要素
        /// </summary>
        private class QueueItem
        {
            /// <summary>
            /// キューイング時のアクティビティ.
            /// </summary>
            private Activity waitingActivity;

            /// <summary>
            /// コールバックの種類.
            /// </summary>
            private CallbackTypes callbackType;

            public QueueItem(Activity activity, CallbackTypes callbackType)
            {
                this.waitingActivity = activity;
                this.callbackType = callbackType;
            }
        };
    }
}

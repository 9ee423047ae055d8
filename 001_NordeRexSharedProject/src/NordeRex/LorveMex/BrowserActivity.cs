/*
 * Handles links opened with the examplesupplies scheme. After starting analytics, it checks that
 * the launch intent is a VIEW whose data carries that scheme. It then opens the license screen if
 * the EULA has not been agreed, and the main screen otherwise. NoHistory lets this screen drop out
 * of the back stack once the next one shows.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using System;
using NordeRex.LorveMex.Services;

namespace NordeRex.LorveMex
{
    /// <summary>
    /// アプリを開くためのアクティビティ
    /// </summary>
    [Activity(
    Theme = "@style/AppSplashTheme",
    NoHistory = true,
    ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
    LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
    [IntentFilter(new[] { "android.intent.action.VIEW" },
    DataScheme = "examplesupplies",
    Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" })]
    public class BrowserActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AnalyticsService.Instance.Init();

            String action = this.Intent.Action;

            // An intent with any other action, or a VIEW intent whose data lacks the scheme,
            // starts no next screen from here.
            if (Intent.ActionView.Equals(action))
            {
                Android.Net.Uri data = this.Intent.Data;
                if(data.ToString().Contains("examplesupplies://"))
                {
                    Intent nextIntent;
                    if (!NordeRexSharedProject.StorageDataDao.GetEulaAgree())
                    {
                        // Eulaを同意していない場合はライセンス画面を表示
                        nextIntent = new Intent(this, typeof(LicenseAgreementActivity));
                    }
                    else
                    {
                        nextIntent = new Intent(this, typeof(MainActivity));
                    }
                    StartActivity(nextIntent);

                }

            }
        }
    }
}

/*
 * Base activity that, each time a derived screen resumes, cancels every notification the app has
 * posted and calls EBFirebaseMessagingService.ClearBadge, so screens built on it clear
 * notifications and the badge on coming to the foreground.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Content;
using Android.Support.V7.App;
using NordeRex.LorveMex.Services;

namespace NordeRex.LorveMex
{
    [Activity(Label = "BaseActivity")]
    public class BaseActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnResume()
        {
            base.OnResume();
            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CancelAll();
            EBFirebaseMessagingService.ClearBadge();
        }
    }
}

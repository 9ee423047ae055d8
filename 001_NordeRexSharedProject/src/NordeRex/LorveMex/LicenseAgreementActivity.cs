/*
 * Gate screen that MainActivity opens in its own place while no licence agreement is stored. It
 * fills the explanation, the licence with privacy policy and both button labels from the string
 * resources. Agree and decline both finish this activity, so Back never returns here.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using NordeRex.LorveMex.Services;
using NordeRex.Resources.Strings;
using CommonUtils = NordeRexSharedProject.CommonUtils;
using StorageDataDao = NordeRexSharedProject.StorageDataDao;

namespace NordeRex.LorveMex
{
	/// <summary>
	/// Shows the licence with the privacy policy until the user agrees: agree stores the agreement
	/// and opens the home screen, decline only closes this screen.
	/// </summary>
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Nosensor)]
	public class LicenseAgreementActivity : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView (Resource.Layout.ActivityLicenseAgreement);
			TextView explanationView = FindViewById<TextView> (Resource.Id.LicenseAgreement_ExplanationText);
			explanationView.Text = NordeRex.Resources.Strings.Resources.RS_LICENSE_EXPLANATION;
			TextView textView = FindViewById<TextView> (Resource.Id.LicenseAgreement_LicenseText);
			textView.Text = CommonUtils.GetEULAWithPrivacyPolicy();

			Button agreeButton = FindViewById<Button> (Resource.Id.LicenseAgreement_AgreeButton);
			agreeButton.Text = NordeRex.Resources.Strings.Resources.RS_AGREE;
			// The agreement is stored before MainActivity starts, because MainActivity's OnCreate
			// checks GetEulaAgree and would otherwise send the user straight back to this screen.
			agreeButton.Click += delegate {
				StorageDataDao.SetEulaAgree(AnalyticsService.Instance);
				StartActivity(new Intent(this, typeof(MainActivity)));
				Finish();
			};

			Button declineButton = FindViewById<Button> (Resource.Id.LicenseAgreement_DeclineButton);
			declineButton.Text = NordeRex.Resources.Strings.Resources.RS_DECLINE;
			// Declining stores nothing, so MainActivity shows this screen again on its next
			// launch.
			declineButton.Click += delegate {
				Finish();
			};

			Title = NordeRex.Resources.Strings.Resources.RS_LICENSE_AGREEMENT;
		}
	}
}

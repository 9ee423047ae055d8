/*
 * Shows the offer privacy policy for the current language and returns the user's choice to the
 * starting activity: Agree finishes with Result.Ok, while Decline or the action bar's up arrow
 * finishes with Result.Canceled.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using NordeRex.Resources.Strings;
using CommonUtils = NordeRexSharedProject.CommonUtils;
using ContentsLoader = NordeRex.Resources.ContentsLoader;

namespace NordeRex.LorveMex
{
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Nosensor)]
	public class OfferPPActivity : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView (Resource.Layout.ActivityOfferPP);
			TextView textView = FindViewById<TextView> (Resource.Id.OfferPP_OfferPPText);
			textView.Text = ContentsLoader.GetOfferPrivacyPolicyString(CommonUtils.GetCurrentLanguage());

			Button agreeButton = FindViewById<Button> (Resource.Id.OfferPP_AgreeButton);
			agreeButton.Text = NordeRex.Resources.Strings.Resources.RS_AGREE;
			agreeButton.Click += delegate {
				SetResult (Result.Ok);
				Finish();
			};

			Button disagreeButton = FindViewById<Button> (Resource.Id.OfferPP_DisagreeButton);
			disagreeButton.Text = NordeRex.Resources.Strings.Resources.RS_DECLINE;
			disagreeButton.Click += delegate {
				SetResult (Result.Canceled);
				Finish();
			};

			Title = NordeRex.Resources.Strings.Resources.RS_OFFER_PP_TITLE;
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeAsUpIndicator (Resource.Drawable.abc_ic_ab_rounded_back);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {
			case Android.Resource.Id.Home:
				SetResult (Result.Canceled);
				Finish ();
				break;
			}
			// Returns true for every item, marking it handled even when it is not Home.
			return true;
		}

		/// <summary>
		/// Consuming every key event, Back included, leaves the two buttons and the up arrow as the
		/// only ways out, and each of them sets a result.
		/// </summary>
		public override bool DispatchKeyEvent (KeyEvent e)
		{
			return true;
		}
	}
}

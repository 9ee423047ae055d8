/*
 * Shows the privacy policy: sets the host activity's title, inflates the layout, and fills its
 * text view with the policy text loaded for the current language.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using NordeRex.Resources.Strings;

namespace NordeRex.LorveMex
{
	public class PrivacyPolicyFragment : Android.Support.V4.App.Fragment
	{
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The title is set again each time the view is created, including after a back-stack
			// pop.
			Activity.Title = NordeRex.Resources.Strings.Resources.RS_PRIVACY_POLICY;
			View view = inflater.Inflate(Resource.Layout.FragmentPrivacyPolicy, container, false);
			TextView textView = view.FindViewById<TextView> (Resource.Id.PrivacyPolicy_PrivacyPolicyText);
			string text = NordeRex.Resources.ContentsLoader.GetPrivacyPolicyString(NordeRexSharedProject.CommonUtils.GetCurrentLanguage());
			textView.Text = text;
			return view;
		}
	}
}

/*
 * Shows the license agreement screen: sets the host activity's title, inflates the layout, and
 * fills its text view with the agreement text for the current language.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using NordeRex.Resources.Strings;

namespace NordeRex.LorveMex
{
	public class EULAFragment : Android.Support.V4.App.Fragment
	{
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// This runs in OnCreateView, so the title is set again whenever the view is recreated.
			Activity.Title = NordeRex.Resources.Strings.Resources.RS_EULA;
			View view = inflater.Inflate(Resource.Layout.FragmentEULA, container, false);
			TextView textView = view.FindViewById<TextView> (Resource.Id.EULA_EULAText);
			string text = NordeRex.Resources.ContentsLoader.GetEULAString(NordeRexSharedProject.CommonUtils.GetCurrentLanguage());
			textView.Text = text;
			return view;
		}
	}
}

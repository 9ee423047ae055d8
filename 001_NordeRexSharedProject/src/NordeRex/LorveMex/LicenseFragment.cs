using Android.OS;
using Android.Views;
using Android.Widget;
using NordeRex.Resources.Strings;

namespace NordeRex.LorveMex
{
	/// <summary>
	/// Shows the open source licences and sets the host activity title each time its view is
	/// created.
	/// </summary>
	public class LicenseFragment : Android.Support.V4.App.Fragment
	{
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Activity.Title = NordeRex.Resources.Strings.Resources.RS_LICENSE;
			View view = inflater.Inflate(Resource.Layout.FragmentLicense, container, false);
			TextView textView = view.FindViewById<TextView> (Resource.Id.License_LicenseText);
			textView.Text = NordeRex.Resources.ContentsLoader.GetLicenseStringForAndroid();
			return view;
		}
	}
}

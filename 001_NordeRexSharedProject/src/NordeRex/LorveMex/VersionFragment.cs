using Android.OS;
using Android.Views;
using Android.Widget;
using NordeRex.Resources.Strings;

namespace NordeRex.LorveMex
{
	/// <summary>
	/// Shows the app name with its version and the copyright, and sets the host activity title
	/// each time its view is created.
	/// </summary>
	public class VersionFragment : Android.Support.V4.App.Fragment
	{
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Activity.Title = NordeRex.Resources.Strings.Resources.RS_VERSION;
			View view = inflater.Inflate(Resource.Layout.FragmentVersion, container, false);
			TextView versionView = view.FindViewById<TextView> (Resource.Id.Version_VersionText);
			versionView.Text = NordeRex.Resources.Strings.Resources.RS_APPLICATION_NAME + " " + NordeRexSharedProject.CommonUtils.GetAppVersionString();
			TextView copyrightView = view.FindViewById<TextView> (Resource.Id.Version_CopyrightText);
			copyrightView.Text = NordeRex.Resources.Strings.Resources.RS_COPYRIGHT_MOBILE;
			return view;
		}
	}
}

/*
 * Builds the information screen. The activity puts a list fragment in its content frame on first
 * creation. That fragment's adapter turns each InfMainSettingType value into a list entry in enum
 * order, keeping the other-app row only when that app supports Android and the current region.
 * Each entry's enum value selects both a view type (header, plain row, row with sub text, row with
 * icon) and its label from a dictionary keyed by the same enum. A tap replaces the list with a
 * detail fragment on the back stack, opens a URL, or starts the other app or its store page.
 * Non-release builds add debug footers.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using NordeRexSharedProject;
using NordeRex.Resources.Strings;

using CommonUtils = NordeRexSharedProject.CommonUtils;
using OtherAppInfo = NordeRexSharedProject.OtherAppInfo;

namespace NordeRex.LorveMex
{
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Nosensor)]
	class InformationActivity : BaseActivity
	{

		#region type
		/// <summary>
		/// These are the view types returned by GetItemViewType. ViewTypeCount is the number of
		/// members, and ListView needs every returned type to be in 0..count-1, which holds because
		/// the values run 0 to 4 in declaration order.
		/// </summary>
		public enum InfMainGetItemType
		{
			Row,
			SubTextRow,
			Header,
			ImageRow,
			Space,
		}
		/// <summary>
		/// Declaration order is display order, because initializeData walks Enum.GetValues, which
		/// returns members sorted by value; each header sits before its rows. Every member needs an
		/// entry in the adapter's ResourceText, or binding its row throws KeyNotFoundException.
		/// </summary>
		public enum InfMainSettingType
		{
			Header_GENERAL,
			Row_OFFER,
			Row_MANAGE_DEVICES,
			Row_PRODUCT_REGISTRATION,
			Header_RS_ABOUT,
			Row_GUIDANCE,
			Row_EULA,
			Row_USAGE_INFO,
			Row_VERSION,
			Row_LICENSE,
			Header_OTHERAPP,
			Row_iPS
		}
		#endregion


		#region override method
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.ActivityInformation);

			// Only on first creation: after a configuration change the fragment manager restores
			// the existing fragment itself, and adding another here would stack a duplicate in the
			// same frame.
			if (savedInstanceState == null)
			{
				SupportFragmentManager.BeginTransaction()
					.Add(Resource.Id.InformationActivity_ContentFrame, new InformationFragment(), typeof(InformationFragment).Name)
					.Commit();
			}
		}

		public override void OnBackPressed()
		{
			// MachineListFragment.isLoading is static; while it is true, back presses are
			// swallowed and neither the fragment back stack nor the activity is popped.
			if (MachineListFragment.isLoading)
				return;

			base.OnBackPressed();
		}
		#endregion


		/// <summary>
		/// Owns the settings list; its adapter maps list positions to InfMainSettingType values,
		/// and OnListItemClick acts on the value at the tapped position.
		/// </summary>
		private class InformationFragment : Android.Support.V4.App.Fragment
		{
			#region override method
			/// <summary>
			/// Kept as a field so OnListItemClick can map a clicked position back to its enum value
			/// through the typed getItem.
			/// </summary>
			CustomAdapter infoAdapter;

			public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
			{
				View view = inflater.Inflate(Resource.Layout.FragmentInformation, container, false);
				ListView listView = view.FindViewById<ListView>(Resource.Id.InformationFragment_ListView);
				listView.Divider = null;
				infoAdapter = new CustomAdapter(Activity);
				listView.Adapter = infoAdapter;
				listView.ItemClick += OnListItemClick;

				// Debug footers show the app id and delete stored data. They are added as
				// non-selectable, so ListView raises no item clicks for them and every clicked
				// position stays inside the adapter's range.
				if(!CommonUtils.IsReleaseVersion())
				{
					TextView appId = new TextView(Activity);
					appId.Text = "AppID=" + StorageDataDao.GetAppId();
					listView.AddFooterView(appId, null, false);

					Button deleteButton = new Button(Activity);
					deleteButton.Text = "Delete Data(1.0.8)";
					deleteButton.Click += delegate
					{
						StorageDataDao.DeleteStorageData(false);
					};

					Button deleteAllButton = new Button(Activity);
					deleteAllButton.Text = "Delete All Data";
					deleteAllButton.Click += delegate
					{
						StorageDataDao.DeleteStorageData(true);
					};

					listView.AddFooterView(deleteButton, null, false);
					listView.AddFooterView(deleteAllButton, null, false);
				}

				return view;
			}

			public override void OnResume()
			{
				base.OnResume();
				// Runs each time the fragment resumes, including after a detail fragment such as
				// EULAFragment, which sets its own title, is popped off the back stack.
				Activity.Title = NordeRex.Resources.Strings.Resources.RS_INFORMATION;
			}
			#endregion

			#region event method
			void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
			{
				// e.Position is used directly as the adapter index, which is valid because the
				// list has no header views and the footers are not clickable.
				InfMainSettingType settingType = infoAdapter.getItem(e.Position);
				switch (settingType)
				{
				case InfMainSettingType.Row_MANAGE_DEVICES:
					// Each detail screen replaces this fragment in the activity's content frame
					// and is added to the back stack, so Back returns to the list; the tag is the
					// fragment's type name.
					FragmentManager.BeginTransaction()
						.Replace(Resource.Id.InformationActivity_ContentFrame, new MachineListFragment(), typeof(MachineListFragment).Name)
						.AddToBackStack(null)
						.Commit();
					break;
				case InfMainSettingType.Row_PRODUCT_REGISTRATION:
					CommonService.ShowURL(Activity, CommonUtils.GetProductRegistrationUrl());
					break;
				case InfMainSettingType.Row_EULA:
					FragmentManager.BeginTransaction()
						.Replace(Resource.Id.InformationActivity_ContentFrame, new EULAFragment(), typeof(EULAFragment).Name)
						.AddToBackStack(null)
						.Commit();
					break;
				case InfMainSettingType.Row_USAGE_INFO:
					FragmentManager.BeginTransaction()
						.Replace(Resource.Id.InformationActivity_ContentFrame, new UsageInfoFragment(), typeof(UsageInfoFragment).Name)
						.AddToBackStack(null)
						.Commit();
					break;
				case InfMainSettingType.Row_VERSION:
					FragmentManager.BeginTransaction()
						.Replace(Resource.Id.InformationActivity_ContentFrame, new VersionFragment(), typeof(VersionFragment).Name)
						.AddToBackStack(null)
						.Commit();
					break;
				case InfMainSettingType.Row_LICENSE:
					FragmentManager.BeginTransaction()
						.Replace(Resource.Id.InformationActivity_ContentFrame, new LicenseFragment(), typeof(LicenseFragment).Name)
						.AddToBackStack(null)
						.Commit();
					break;
				case InfMainSettingType.Row_GUIDANCE:
					FragmentManager.BeginTransaction()
						.Replace(Resource.Id.InformationActivity_ContentFrame, GuideMainFragment.NewInstance(false), typeof(GuideMainFragment).Name)
						.AddToBackStack(null)
						.Commit();
					break;
				case InfMainSettingType.Row_OFFER:
					FragmentManager.BeginTransaction()
						.Replace(Resource.Id.InformationActivity_ContentFrame, GuideOfferFragment.NewInstance(false), typeof(GuideOfferFragment).Name)
						.AddToBackStack(null)
						.Commit();
					break;
				case InfMainSettingType.Row_iPS:
					{
						// Item1 tells whether the other app is installed and Item2 is the intent
						// that starts it. When the app is absent, a market URI built from its
						// package name opens its store page instead.
						var resolveInfo = CommonService.IsInstallediPS(Activity);
						if (resolveInfo.Item1)
						{
							StartActivity(resolveInfo.Item2);
						}
						else
						{
							Intent intent = new Intent(Intent.ActionView);
							intent.SetData(Android.Net.Uri.Parse("market://details?id=" + OtherAppInfo.IPS.PackageName));
							StartActivity(intent);
						}
						break;
					}

				// Header rows are disabled by IsEnabled and never reach here; any row not listed
				// falls through with no action.
				default:
					break;
				}
			}
			#endregion


			private class CustomAdapter : BaseAdapter
			{

				/// <summary>
				/// Holds the enum values actually shown, in display order; Count, positions and
				/// view types all come from this list, not from the enum.
				/// </summary>
				List<InfMainSettingType> mData;
				/// <summary>
				/// Holds the label for each enum value; headers and rows read it by key when they
				/// are bound.
				/// </summary>
				Dictionary<InfMainSettingType, string> ResourceText;

				private LayoutInflater mInflater;


				public CustomAdapter(Context context)
				{
					mData = new List<InfMainSettingType>();
					ResourceText = new Dictionary<InfMainSettingType, string>
					{
						{ InfMainSettingType.Header_GENERAL, NordeRex.Resources.Strings.Resources.RS_GENERAL },
						{ InfMainSettingType.Row_MANAGE_DEVICES, NordeRex.Resources.Strings.Resources.RS_MANAGE_DEVICES },
						{ InfMainSettingType.Row_PRODUCT_REGISTRATION, NordeRex.Resources.Strings.Resources.RS_PRODUCT_REGISTRATION },
						{ InfMainSettingType.Header_RS_ABOUT, NordeRex.Resources.Strings.Resources.RS_ABOUT },
						{ InfMainSettingType.Row_EULA, NordeRex.Resources.Strings.Resources.RS_EULA },
						{ InfMainSettingType.Row_USAGE_INFO, NordeRex.Resources.Strings.Resources.RS_USAGE_INFO },
						{ InfMainSettingType.Row_VERSION, NordeRex.Resources.Strings.Resources.RS_VERSION },
						{ InfMainSettingType.Row_LICENSE, NordeRex.Resources.Strings.Resources.RS_LICENSE },
						{ InfMainSettingType.Row_GUIDANCE, NordeRex.Resources.Strings.Resources.RS_GUIDANCE },
						{ InfMainSettingType.Row_OFFER, NordeRex.Resources.Strings.Resources.RS_SPECIAL_OFFER },
						{ InfMainSettingType.Header_OTHERAPP, NordeRex.Resources.Strings.Resources.RS_OTHER_BROTHER_APPS },
						{ InfMainSettingType.Row_iPS, OtherAppInfo.IPS.ApplicationName },
					};
					mInflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;

					initializeData();
				}

				void initializeData()
				{
					// Adds every member except Row_iPS unconditionally. Example: where the other
					// app is not supported, the list holds 11 entries and ends with
					// Header_OTHERAPP.
					foreach (InfMainSettingType type in Enum.GetValues(typeof(InfMainSettingType)))
					{
						switch (type)
						{
						case InfMainSettingType.Row_iPS:
							if (OtherAppInfo.IPS.IsSupportedAndroid && OtherAppInfo.IPS.isSupportedRegion(CommonUtils.GetCurrentRegion()))
							{
								mData.Add(type);
							}
							break;
						default:
							mData.Add(type);
							break;
						}
					}

				}

				#region implementation abstract method
				public override int Count
				{
					get { return mData.Count; }
				}

				/// <summary>
				/// Returns null for every position; this code reads entries only through the typed
				/// getItem below, whose name differs only in case.
				/// </summary>
				public override Java.Lang.Object GetItem(int position)
				{
					return null;
				}
				public InfMainSettingType getItem(int position)
				{
					return mData[position];
				}

				public override long GetItemId(int position)
				{
					return 0;
				}
				#endregion

				#region get view type method
				/// <summary>
				/// Decides which layout a position uses. ListView recycles a convert view only into
				/// a position of the same type, which lets each get*View method cast the view's Tag
				/// to the matching holder. Row_MANAGE_DEVICES is the only sub-text row, and
				/// unlisted values fall back to Row.
				/// </summary>
				public override int GetItemViewType(int position)
				{
					switch (getItem(position))
					{
					case InfMainSettingType.Row_MANAGE_DEVICES:
						return (int)InfMainGetItemType.SubTextRow;
					case InfMainSettingType.Row_OFFER:
					case InfMainSettingType.Row_PRODUCT_REGISTRATION:
					case InfMainSettingType.Row_GUIDANCE:
					case InfMainSettingType.Row_EULA:
					case InfMainSettingType.Row_USAGE_INFO:
					case InfMainSettingType.Row_VERSION:
					case InfMainSettingType.Row_LICENSE:
						return (int)InfMainGetItemType.Row;
					case InfMainSettingType.Header_GENERAL:
					case InfMainSettingType.Header_RS_ABOUT:
					case InfMainSettingType.Header_OTHERAPP:
						return (int)InfMainGetItemType.Header;
					case InfMainSettingType.Row_iPS:
						return (int)InfMainGetItemType.ImageRow;
					default:
						return (int)InfMainGetItemType.Row;

					}
				}

				/// <summary>
				/// Only the three header values are disabled; any enum member added later is
				/// clickable by default.
				/// </summary>
				public override bool IsEnabled(int position)
				{
					InfMainSettingType type = getItem(position);
					switch (type)
					{
					case InfMainSettingType.Header_GENERAL:
					case InfMainSettingType.Header_RS_ABOUT:
					case InfMainSettingType.Header_OTHERAPP:
						return false;
					default:
						return true;
					}

				}

				public override View GetView(int position, View convertView, ViewGroup parent)
				{
					var itemType = GetItemViewType(position);
					switch ((InfMainGetItemType)itemType)
					{
					case InfMainGetItemType.Row:
						return getRowView(position, convertView, parent);
					case InfMainGetItemType.SubTextRow:
						return getSubTextRowView(position, convertView, parent);
					case InfMainGetItemType.Header:
						return getHeaderView(position, convertView, parent);
					case InfMainGetItemType.Space:
						return getSpaceView(position, convertView, parent);
					case InfMainGetItemType.ImageRow:
						return getAppRowView(position, convertView, parent);
					default:
						return null;
					}
				}

				public override int ViewTypeCount
				{
					get
					{
						// Counts every InfMainGetItemType member, five in all, so types 0 through
						// 4 are valid; ListView sizes its recycling pools from this value.
						return Enum.GetValues(typeof(InfMainGetItemType)).Length;
					}
				}
				#endregion

				#region Data view holder
				/// <summary>
				/// Holders derive from Java.Lang.Object because View.Tag stores a Java object; each
				/// one keeps the child views found once at inflation.
				/// </summary>
				public class HeaderViewHolder : Java.Lang.Object
				{
					public TextView textView;
				}
				public class SpaceViewHolder : Java.Lang.Object
				{
				}
				public class RowViewHolder : Java.Lang.Object
				{
					public TextView textLabel;
				}
				public class AppRowViewHolder : Java.Lang.Object
				{
					public ImageView iconImage;
					public TextView textLabel;
				}
				public class SubTextRowViewHolder : Java.Lang.Object
				{
					public TextView textTitle;
					public TextView textSubTitle;
				}
				#endregion


				#region Get View Method
				View getHeaderView(int position, View convertView, ViewGroup parent)
				{
					HeaderViewHolder holder;
					InfMainSettingType type = getItem(position);

					// if it's not recycled, initialize some attributes
					if (convertView == null)
					{
						holder = new HeaderViewHolder();
						convertView = mInflater.Inflate(Resource.Layout.SettingHeader, null);
						holder.textView = convertView.FindViewById(Resource.Id.Header_Label) as TextView;
						convertView.Tag = holder;
					}
					else
					{
						// A recycled view comes from a position of the same view type, so its Tag
						// holds a HeaderViewHolder.
						holder = convertView.Tag as HeaderViewHolder;
					}

					holder.textView.Text = ResourceText[type];

					return convertView;
				}

				View getSpaceView(int position, View convertView, ViewGroup parent)
				{
					SpaceViewHolder holder;

					if (convertView == null)
					{
						holder = new SpaceViewHolder();
						convertView = mInflater.Inflate(Resource.Layout.SettingSpace, null);
						convertView.Tag = holder;
					}
					else
					{
						holder = convertView.Tag as SpaceViewHolder;
					}

					return convertView;
				}

				View getSubTextRowView(int position, View convertView, ViewGroup parent)
				{
					SubTextRowViewHolder holder;
					InfMainSettingType type = getItem(position);

					if (convertView == null)
					{
						holder = new SubTextRowViewHolder();
						convertView = mInflater.Inflate(Resource.Layout.SettingRowSubText, null);
						holder.textTitle = convertView.FindViewById<TextView>(Resource.Id.Row_TitleTextView);
						holder.textSubTitle = convertView.FindViewById<TextView>(Resource.Id.Row_SubTitleTextView);
						convertView.Tag = holder;
					}
					else
					{
						holder = convertView.Tag as SubTextRowViewHolder;
					}

					holder.textTitle.Text = ResourceText[type];
					// The subtitle is formatted on every bind from the current device count, so it
					// updates whenever the list redraws. With a format such as '{0} devices' and a
					// count of 3, it reads '3 devices'.
					holder.textSubTitle.Text = String.Format(NordeRex.Resources.Strings.Resources.RS_MANAGE_DEVICES_INFO, PrinterDataManager.NumberOfDisplayDevices);

					return convertView;
				}

				View getRowView(int position, View convertView, ViewGroup parent)
				{
					RowViewHolder holder;
					InfMainSettingType type = getItem(position);

					// if it's not recycled, initialize some attributes
					if (convertView == null)
					{
						holder = new RowViewHolder();
						convertView = mInflater.Inflate(Resource.Layout.SettingRowLabel, null);
						holder.textLabel = convertView.FindViewById(Resource.Id.Row_TitleTextView) as TextView;
						convertView.Tag = holder;
					}
					else
					{
						holder = convertView.Tag as RowViewHolder;
					}
					holder.textLabel.Text = ResourceText[type];

					return convertView;
				}

				View getAppRowView(int position, View convertView, ViewGroup parent)
				{
					AppRowViewHolder holder;
					InfMainSettingType type = getItem(position);

					// if it's not recycled, initialize some attributes
					if (convertView == null)
					{
						holder = new AppRowViewHolder();
						convertView = mInflater.Inflate(Resource.Layout.SettingRowImage, null);
						holder.textLabel = convertView.FindViewById<TextView>(Resource.Id.Row_AppName);
						holder.iconImage = convertView.FindViewById<ImageView>(Resource.Id.Row_Icon);
						convertView.Tag = holder;
					}
					else
					{
						holder = convertView.Tag as AppRowViewHolder;
					}
					holder.textLabel.Text = ResourceText[type];
					// Only Row_iPS sets an icon; it is the only value mapped to ImageRow, so a
					// recycled image row always receives the same picture.
					if (type == InfMainSettingType.Row_iPS)
						holder.iconImage.SetImageResource(Resource.Drawable.appicon_iphoto);

					return convertView;
				}

				#endregion



			}

		}
	}


}

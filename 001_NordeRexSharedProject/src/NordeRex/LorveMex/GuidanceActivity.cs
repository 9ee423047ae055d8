/*
 * Hosts the three-step first-run guidance as fragments swapped in one container: a main page, an
 * offer page and a connection page. Each page's fragment calls back through
 * IGuidanceCallback.GotoNextPage with its own page type. This activity then replaces the container
 * with the next fragment and pushes a back-stack entry named after that fragment's type. The back
 * key is intercepted so that it only steps back from the offer page. The last page marks the
 * guidance as shown and closes the activity.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using NordeRex.Resources.Strings;
using NordeRex.LorveMex.Services;

using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using NordeRexSharedProject.Services;

namespace NordeRex.LorveMex
{
    /// <summary>
    /// ガイダンスのメインアクティビティ.
    /// </summary>

    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class GuidanceActivity : BaseActivity, IGuidanceCallback
    {
        #region Activity methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set our view from the "guidance" layout resource
            SetContentView(Resource.Layout.guidance);

            // On recreation the fragment manager restores the existing fragments. Adding here only
            // on a fresh start keeps a single main page rather than a stacked duplicate.
            if (savedInstanceState == null)
            {
                // The main page is itself pushed on the back stack, so the entry count is at least
                // one while it shows.
                SupportFragmentManager.BeginTransaction()
                        .Add(Resource.Id.root_container, GuideMainFragment.NewInstance(true))
                        .AddToBackStack(typeof(GuideMainFragment).Name)
                        .Commit();
            }
        }

        #endregion

        /// <summary>
        /// 戻るをオーバライドする.
        /// </summary>
        /// <param name="e">Event.</param>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Only the key-down of Back is consumed; every other key or action goes to the default
            // handling.
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                if (SupportFragmentManager.BackStackEntryCount > 0)
                {
                    // オファー画面表示中は前の画面に戻す.
                    Android.Support.V4.App.FragmentManager.IBackStackEntry currentEntry = SupportFragmentManager
                        .GetBackStackEntryAt(SupportFragmentManager.BackStackEntryCount - 1);
                    // Entry names are the fragment type names given in AddToBackStack, so this
                    // matches only when the offer page is on top. On the main or connection page,
                    // Back does nothing and the user stays inside the flow.
                    if (currentEntry.Name == typeof(GuideOfferFragment).Name)
                    {
                        SupportFragmentManager.PopBackStack();
                    }
                }

                return true;    // デフォルトの動作を上書きする
            }

            return base.DispatchKeyEvent(e);
        }

        /// <summary>
        /// 次のページに遷移する.
        /// </summary>
        /// <param name="type">現在のページのタイプ.</param>
        public void GotoNextPage(GuidePageType type)
        {
            switch (type)
            {
                // Each case names the page being left: main leads to the offer page, and offer
                // leads to the connection page.
                case GuidePageType.main:
                    SupportFragmentManager.BeginTransaction()
                            .Replace(Resource.Id.root_container, GuideOfferFragment.NewInstance(true))
                            .AddToBackStack(typeof(GuideOfferFragment).Name)
                            .Commit();
                    break;
                case GuidePageType.offer:
                    SupportFragmentManager.BeginTransaction()
                            .Replace(Resource.Id.root_container, new GuideWifiFragment())
                            .AddToBackStack(typeof(GuideWifiFragment).Name)
                            .Commit();
                    break;
                case GuidePageType.wifi:
                    // '接続ガイダンス'画面を表示済みにして終了する. 
                    StorageDataDao.SetGuidanceShown();
                    Finish();
                    break;
            }
        }

        /// <summary>
        /// 前のページに遷移する.
        /// </summary>
        /// <param name="type">現在のページのタイプ.</param>
        public void GotoPrevPage(GuidePageType type)
        {
        }

        /// <summary>
        /// '接続ガイダンス'画面
        /// </summary>
        public class GuideWifiFragment : Android.Support.V4.App.Fragment
        {
            /// <summary>
            /// Set in OnAttach and cleared in OnDetach, so it is non-null only while attached to a
            /// host that implements the interface.
            /// </summary>
            private IGuidanceCallback mCallback;

            public override void OnAttach(Context context)
            {
                base.OnAttach(context);
                // The callback is only set when the host implements IGuidanceCallback; otherwise
                // the button taps do nothing.
                if (context is IGuidanceCallback)
                {
                    mCallback = (IGuidanceCallback)context;
                }
            }

            public override void OnDetach()
            {
                base.OnDetach();
                mCallback = null;
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                Activity.Title = NordeRex.Resources.Strings.Resources.RS_CONNECT_GUIDE_TITLE;

                var view = inflater.Inflate(Resource.Layout.connectguide, container, false);
                var textExplanationTitle = view.FindViewById<TextView>(Resource.Id.textviewExplanationTitle);
                textExplanationTitle.Text = NordeRex.Resources.Strings.Resources.RS_CONNECT_EXPLANATION_TITLE;
                var textExplanation = view.FindViewById<TextView>(Resource.Id.textviewExplanation);
                textExplanation.Text = NordeRex.Resources.Strings.Resources.RS_CONNECT_EXPLANATION_MESSAGE;

                var searchButton = view.FindViewById<Button>(Resource.Id.buttonNextPage);
                searchButton.Text = NordeRex.Resources.Strings.Resources.RS_SEARCH;
                searchButton.Click += (o, e) => {
                    // Disabled before logging and advancing, so further taps cannot log the event
                    // twice or finish twice. Nothing here re-enables it.
                    searchButton.Enabled = false;
                    AnalyticsService.Instance.LogEventWithVersion(AnalyticsServiceBase.EventId_Connect_Search_Click);

                    if (mCallback != null)
                    {
                        mCallback.GotoNextPage(GuidePageType.wifi);
                    }
                };

                return view;
            }
        }
    }
}

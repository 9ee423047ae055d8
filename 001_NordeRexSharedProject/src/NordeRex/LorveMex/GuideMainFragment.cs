/*
 * Shows the first guidance page, whose texts all come from string resources. NewInstance stores a
 * mode flag in the fragment arguments, and OnCreate reads it back. OnCreateView uses the flag to
 * choose the title and to decide whether to show the Next button. In guidance mode, the button
 * asks the attached host, through IGuidanceCallback, to leave the main page.
 */
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using NordeRex.Resources.Strings;
using NordeRexSharedProject;

namespace NordeRex.LorveMex
{
    public class GuideMainFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Newインスタンスパラメータ名'is_guide'.
        /// </summary>
        private static readonly string EXTRA_IS_GUIDE = "extra.is.guide";

        /// <summary>
        /// 初期画面から遷移したとされる場合 True
        /// ガイダンスメニューから遷移したとされる場合 false
        /// </summary>
        private bool mFromGuidance = false;

        /// <summary>
        /// Set in OnAttach only when the host implements IGuidanceCallback, and cleared in
        /// OnDetach.
        /// </summary>
        private IGuidanceCallback mCallback;

        public GuideMainFragment()
        {
        }

        /// <summary>
        /// Newインスタンスを作成する
        /// </summary>
        /// <param name="isGuide"></param>
        /// <returns></returns>
        public static GuideMainFragment NewInstance(bool isGuide)
        {
            var fragment = new GuideMainFragment();
            var bundle = new Bundle();
            // Keeping the flag in Arguments rather than only in a field lets it survive the
            // framework recreating the fragment through the empty constructor.
            bundle.PutBoolean(EXTRA_IS_GUIDE, isGuide);
            fragment.Arguments = bundle;
            return fragment;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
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

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var bundle = Arguments;
            // Defaults to false when the key is absent, which hides the Next button.
            mFromGuidance = bundle.GetBoolean(EXTRA_IS_GUIDE, false);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Guidance mode shows the application name as the title; the other mode shows the
            // guidance title.
            Activity.Title = mFromGuidance ? NordeRex.Resources.Strings.Resources.RS_APPLICATION_NAME : NordeRex.Resources.Strings.Resources.RS_GUIDANCE;

            // Inflated without attaching, because the fragment manager adds the returned view to
            // the container itself.
            View view = inflater.Inflate(Resource.Layout.guidemain, container, false);

            var textGuideTitle = view.FindViewById<TextView>(Resource.Id.textviewGuideTitle);
            textGuideTitle.Text = NordeRex.Resources.Strings.Resources.RS_GUIDANCE_TITLE;
            var textGuideMessage = view.FindViewById<TextView>(Resource.Id.textviewGuidanceMessage);
            textGuideMessage.Text = NordeRex.Resources.Strings.Resources.RS_GUIDANCE_MESSAGE;
            var textGuideMessage1 = view.FindViewById<TextView>(Resource.Id.textviewGuidanceMessage1);
            textGuideMessage1.Text = NordeRex.Resources.Strings.Resources.RS_GUIDANCE_MESSAGE_1;
            var textGuideMessage2 = view.FindViewById<TextView>(Resource.Id.textviewGuidanceMessage2);
            textGuideMessage2.Text = NordeRex.Resources.Strings.Resources.RS_GUIDANCE_MESSAGE_2;
            var textGuideMessage3 = view.FindViewById<TextView>(Resource.Id.textviewGuidanceMessage3);
            textGuideMessage3.Text = NordeRex.Resources.Strings.Resources.RS_GUIDANCE_MESSAGE_3;

            var nextpageButton = view.FindViewById<Button>(Resource.Id.buttonNextPage);
            nextpageButton.Text = NordeRex.Resources.Strings.Resources.RS_NEXT;
            // Gone rather than Invisible, so outside guidance mode the button also takes no layout
            // space.
            nextpageButton.Visibility = mFromGuidance ? ViewStates.Visible : ViewStates.Gone;
            nextpageButton.Click += (o, e) => {
                // mCallback is null once detached or when the host is not IGuidanceCallback, so
                // taps then do nothing.
                if (mCallback != null)
                {
                    // Passing main tells the host which page is being left, so GuidanceActivity
                    // moves on to the offer page.
                    mCallback.GotoNextPage(GuidePageType.main);
                }
            };
            return view;
        }
    }
}

/*
 * Shows the offer-consent page in one of two modes, chosen by the argument flag. In guidance mode,
 * one button opens the privacy-policy screen for a result and another declines; either path stores
 * the push-notification consent locally and can ask the host to leave the offer page. In menu
 * mode, a switch mirrors the stored consent. Turning the switch on goes through the policy screen,
 * while turning it off or returning with OK stores the value and registers it with the server
 * under a loading overlay. After each step, the switch is reset to the consent stored in
 * StorageDataDao.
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
using NordeRex.LorveMex.Services;
using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using NordeRexSharedProject.Services;
using System;
using System.Threading.Tasks;

namespace NordeRex.LorveMex
{
    /// <summary>
    /// オファー同意画面Fragment.
    /// </summary>
    public class GuideOfferFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Newインスタンスパラメータ名'is_guide'.
        /// </summary>
        private static readonly string EXTRA_IS_GUIDE = "extra.is.guide";

        /// <summary>
        /// プライバシーポリシー画面を起動するリクエストコード.
        /// </summary>
        private static readonly int OFFER_PP_REQUESTCODE = 1;

        /// <summary>
        /// 初期画面から遷移したとされる場合 True
        /// ガイダンスメニューから遷移したとされる場合 false
        /// </summary>
        private bool mFromGuide = false;

        private IGuidanceCallback mCallback;

        /// <summary>
        /// switchOffer and layout_loading are looked up only in menu mode, and buttonPP only in
        /// guidance mode. The others stay null, so code that uses them must check the mode first.
        /// </summary>
        private Android.Widget.Switch switchOffer;
        private RelativeLayout layout_loading;
        /// <summary>
        /// Rebuilt in every OnCreateView; used by the fetch started in OnResume and by
        /// updateAccepted.
        /// </summary>
        private ServiceDataManager serviceManager;
        private Button buttonPP;
        /// <summary>
        /// Static, so once a fetch succeeds no instance of this fragment fetches again for the rest
        /// of the process. A failed fetch leaves it false, and the next OnResume retries.
        /// </summary>
        private static bool isAgreedValueObtained = false;

        public GuideOfferFragment()
        {
        }

        /// <summary>
        /// Newインスタンスを作成する
        /// </summary>
        /// <param name="isGuide"></param>
        /// <returns></returns>
        public static GuideOfferFragment NewInstance(bool isGuide)
        {
            var fragment = new GuideOfferFragment();
            var bundle = new Bundle();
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
            // Defaults to false, which is menu mode, when the key is absent.
            mFromGuide = bundle.GetBoolean(EXTRA_IS_GUIDE, false);
        }

        /// <summary>
        /// Built before anything else in the view, so it exists by OnResume, which follows
        /// OnCreateView.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            //ServiceData初期化
            serviceManager = new ServiceDataManager(NetworkReachabilityService.Instance);

            View view = inflater.Inflate(Resource.Layout.guideoffer, container, false);

            Activity.Title = NordeRex.Resources.Strings.Resources.RS_SPECIAL_OFFER;
            // メッセージ
            var textMessageExplanationTitle = view.FindViewById<TextView>(Resource.Id.textviewExplanationTitle);
            textMessageExplanationTitle.Text = NordeRex.Resources.Strings.Resources.RS_OFFER_EXPLANATION_TITLE;
            var textMessageExplanation = view.FindViewById<TextView>(Resource.Id.textviewExplanation);
            textMessageExplanation.Text = NordeRex.Resources.Strings.Resources.RS_OFFER_EXPLANATION_MESSAGE;

            var layoutGuidance = view.FindViewById<LinearLayout>(Resource.Id.layoutGuide);
            var layoutUsual = view.FindViewById<LinearLayout>(Resource.Id.layoutUsual);
            // The two layouts are exclusive: one mode's controls are shown and the other's take no
            // space.
            layoutGuidance.Visibility = mFromGuide ? ViewStates.Visible : ViewStates.Gone;
            layoutUsual.Visibility = mFromGuide ? ViewStates.Gone : ViewStates.Visible;

            if (mFromGuide)
            {
                // ガイダンスからきた場合
                buttonPP = view.FindViewById<Button>(Resource.Id.buttonPP);
                buttonPP.Text = NordeRex.Resources.Strings.Resources.RS_OFFER_GET_DISCOUNT;
                buttonPP.Click += (o, e) => {
                    // Stays disabled until OnActivityResult re-enables it, so a second tap cannot
                    // start a second policy screen.
                    buttonPP.Enabled = false;
                    Intent intent = new Intent(Activity, typeof(OfferPPActivity));

                    AnalyticsService.Instance.LogEventWithVersion(AnalyticsServiceBase.EventId_Offering_Get_Discount_Click);

                    // Started from the fragment, so the result comes back to this fragment's
                    // OnActivityResult with the same request code.
                    this.StartActivityForResult(intent, OFFER_PP_REQUESTCODE);
                };

                var buttonNotNow = view.FindViewById<Button>(Resource.Id.buttonNotNow);
                buttonNotNow.Text = NordeRex.Resources.Strings.Resources.RS_OFEER_NOT_NOW;
                buttonNotNow.Click += (o, e) => {
                    // Declining stores false without a server call, then moves the host on to the
                    // connection page.
                    StorageDataDao.SetAgreementValue(AgreementTypes.push_notification, false, true);

                    AnalyticsService.Instance.LogEventWithVersion(AnalyticsServiceBase.EventId_Offering_Not_Now_Click);

                    if (mCallback != null)
                    {
                        mCallback.GotoNextPage(GuidePageType.offer);
                    }
                };

            }
            else
            {
                // 画面ロード表示用
                layout_loading = view.FindViewById<RelativeLayout>(Resource.Id.layoutLoding);
                // Hidden at first; getOfferAgreement and updateAccepted show it while waiting on
                // the server.
                layout_loading.Visibility = ViewStates.Gone;

                // オファー受信スイッチのラベル
                var textReceiveOffer = view.FindViewById<TextView>(Resource.Id.textviewRecieveOffer);
                textReceiveOffer.Text = NordeRex.Resources.Strings.Resources.RS_RECEIVE_OFFER;

                switchOffer = view.FindViewById<Android.Widget.Switch>(Resource.Id.switchOffer);
                switchOffer.Checked = StorageDataDao.GetAgreementValue(AgreementTypes.push_notification);

                // This also fires when code sets Checked, which it sets only to the stored value;
                // only a change by the user, away from that value, is acted on.
                switchOffer.CheckedChange += (o, e) =>
                {
                    if (switchOffer.Checked == StorageDataDao.GetAgreementValue(AgreementTypes.push_notification))
                    {
                        return;
                    }
                    // Turning the switch on requires consent on the policy screen first, and the
                    // switch stays checked until OnActivityResult either registers the value or
                    // resets it. Turning it off registers false right away.
                    if (switchOffer.Checked)
                    {
                        Intent intent = new Intent(Activity, typeof(OfferPPActivity));
                        this.StartActivityForResult(intent, OFFER_PP_REQUESTCODE);
                    }
                    else
                    {
                        // Not awaited, so the handler returns while the registration runs.
                        updateAccepted(false);
                    }

                };

            }
            return view;
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == OFFER_PP_REQUESTCODE)
            {
                if (!mFromGuide)
                {
                    if (resultCode == (int)Result.Ok)
                    {
                        // OK in menu mode stores true and registers it with the server.
                        updateAccepted(true);
                    }
                    else
                    {
                        // Any other result, including Back from the policy screen, resets the
                        // switch to the stored value. The CheckedChange handler then sees no
                        // difference and does nothing.
                        switchOffer.Checked = StorageDataDao.GetAgreementValue(AgreementTypes.push_notification);
                    }
                }
                else
                {

                    // In guidance mode the result is stored either way, but only OK leaves the
                    // offer page. A decline keeps the user here with the button usable again.
                    buttonPP.Enabled = true;
                    StorageDataDao.SetAgreementValue(AgreementTypes.push_notification, resultCode == (int)Result.Ok, true);

                    if (resultCode == (int)Result.Ok)
                    {
                        AnalyticsService.Instance.LogEventWithVersion(AnalyticsServiceBase.EventId_Offering_Agree_Click);

                        if (mCallback != null)
                        {
                            mCallback.GotoNextPage(GuidePageType.offer);
                        }
                    }
                    else
                    {
                        AnalyticsService.Instance.LogEventWithVersion(AnalyticsServiceBase.EventId_Offering_Decline_Click);
                    }
                }
            }
        }

        /// <summary>
        /// 表示時にオファー同意情報を取得する
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // Not awaited; only the menu mode, which has the switch, fetches.
            getOfferAgreement();
        }

        /// <summary>
        /// オファー同意情報取得
        /// </summary>
        /// <returns></returns>
        private async Task getOfferAgreement()
        {
            // 取得済みの場合、ガイダンスからきた場合は処理中断
            if (isAgreedValueObtained || mFromGuide)
                return;

            // 画面ブロック
            layout_loading.Visibility = ViewStates.Visible;
            // データ取得
            var errorCode = await this.serviceManager.GetOfferAgreements();

            // 取得が成功した場合は、フラグを取得済みにする
            if (errorCode == ErrorCode.E00000)
                isAgreedValueObtained = true;

            // 同意値をスイッチに反映する
            switchOffer.Checked = StorageDataDao.GetAgreementValue(AgreementTypes.push_notification);

            // 画面の表示モードを通常に戻す
            layout_loading.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// オファー同意値を登録する
        /// </summary>
        private async Task updateAccepted(bool val)
        {
            // The value is stored locally before registering. Afterwards the switch shows the
            // stored value, not val.
            layout_loading.Visibility = ViewStates.Visible;

            StorageDataDao.SetAgreementValue(AgreementTypes.push_notification, val, true);
            var error = await this.serviceManager.RegisterOfferAgreements();
            // Records whether the server registration succeeded; the locally stored consent keeps
            // the new value even when it failed.
            StorageDataDao.SetAgreementInformed(error == ErrorCode.E00000);
            // 同意値をスイッチに反映する
            switchOffer.Checked = StorageDataDao.GetAgreementValue(AgreementTypes.push_notification);

            layout_loading.Visibility = ViewStates.Gone;

            // A failed registration shows the error dialog, which MessageDialogService skips if
            // another of its dialogs is already showing.
            if (error != ErrorCode.E00000)
            {
                MessageDialogService.ShowSimpleError(this.Activity, error);
            }
        }
    }
}

/*
 * Shows a modal coupon dialog whose title, message, expiration and discount code all come from
 * CouponManager for the coupon id passed to ShowDialog. The id and the showing instance are static
 * fields: ShowDialog sets them, OnCreate inflates the layout and finds its views, and
 * OnCreateDialog fills the texts, wires the close and copy buttons and picks the how-to-use image
 * for the current language. Copying puts the code on the clipboard, marks the coupon as copied,
 * and shows a message whose OK button closes this dialog.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using NordeRex.Resources.Strings;
using NordeRexSharedProject;
using Android.Widget;
using Android.Content;
using StringResources = NordeRex.Resources.Strings.Resources;

namespace NordeRex.LorveMex
{
    /// <summary>
    /// クーポン情報クラスです。
    /// </summary>
    public class CopyDiscountCodeDialog : DialogFragment
    {
        /// <summary>
        /// TAG名定義
        /// </summary>
        private static readonly string TAG_COPY_DISCOUNT_DIALOG = "copy.discount.dialog.tag";
        /// <summary>
        /// ダイアログクラス
        /// </summary>
        private static DialogFragment mDialog;

        /// <summary>
        /// クーポンID。
        /// </summary>
        private static string couponId;
        /// <summary>
        /// 表示画面クラス
        /// </summary>
        protected View mContentView;

        /// <summary>
        /// Views of the coupon layout, found in OnCreate and filled in OnCreateDialog.
        /// </summary>
        private ImageButton buttonCloseCoupon;
        private Button buttonCopyDiscountCode;
        private TextView textCouponTitle;
        private TextView textCouponMessage;
        private TextView textCouponExpiration;
        private TextView textDiscountUsage;
        private ImageView imageViewHowToUse;

        /// <summary>
        /// このダイアログを表示します。
        /// </summary>
        /// <param name="manager">マネージャ</param>
        /// <param name="id">クーポンID</param>
        public static void ShowDialog(FragmentManager manager, string id)
        {
            // If a dialog with this tag is already present nothing changes, so the coupon id of
            // the one shown stays as it was.
            if (manager.FindFragmentByTag(TAG_COPY_DISCOUNT_DIALOG) != null)
            {
                return;
            }
            mDialog = new CopyDiscountCodeDialog();
            mDialog.Show(manager, TAG_COPY_DISCOUNT_DIALOG);
            couponId = id;
        }

        /// <summary>
        /// このダイアログが表示中か
        /// </summary>
        public static bool IsActive
        {
            // True only while the fragment exists, has built its Dialog and that Dialog is
            // showing.
            get { return (mDialog != null && mDialog.Dialog != null && mDialog.Dialog.IsShowing); }
        }

        /// <summary>
        /// ダイアログ生成時の処理です。
        /// </summary>
        /// <param name="savedInstanceState">前回の状態</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mContentView = LayoutInflater.From(Activity).Inflate(Resource.Layout.copy_discount_layout, null);

            buttonCloseCoupon = mContentView.FindViewById<ImageButton>(Resource.Id.ButtonCloseCoupon);
            buttonCopyDiscountCode = mContentView.FindViewById<Button>(Resource.Id.ButtonCopyDiscountCode);
            textCouponTitle = mContentView.FindViewById<TextView>(Resource.Id.textCouponTitle);
            textCouponMessage = mContentView.FindViewById<TextView>(Resource.Id.textCouponMessage);
            textCouponExpiration = mContentView.FindViewById<TextView>(Resource.Id.textCouponExpiration);
            textDiscountUsage = mContentView.FindViewById<TextView>(Resource.Id.textDiscountUsage);
            imageViewHowToUse = mContentView.FindViewById<ImageView>(Resource.Id.imageViewHowToUse);
            // After a restore the new instance becomes the static mDialog, the message service is
            // asked to close its message, and the dialog dismisses itself instead of being shown
            // again.
            if (savedInstanceState != null)
            {
                mDialog = this;
                MessageDialogService.CloseMessage();
                mDialog.Dismiss();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            //新規にViewを作成してViewに返す
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        /// <summary>
        /// ダイアログ画面生成時の処理
        /// </summary>
        /// <param name="savedInstanceState">前回の状態</param>
        /// <returns>ダイアログクラス</returns>
        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var builder = new AlertDialog.Builder(Activity);
            buttonCopyDiscountCode.Text = StringResources.BUTTON_TITLE_COPY_DISCOUNT;
            textCouponTitle.Text = CouponManager.GetCouponTitle(couponId);
            textCouponMessage.Text = CouponManager.GetCouponMessage(couponId);
            // The expiration line joins the validity label and the expiration formatted by
            // CommonUtils with " : ".
            textCouponExpiration.Text = StringResources.RS_VALIDATED_DATE + " : " + CommonUtils.GetUpdateTimeString(CouponManager.GetCouponExpiration(couponId), true);
            textDiscountUsage.Text = StringResources.RS_DISCOUNT_USAGE;
            // The close image button dismisses through the static field, which ShowDialog or a
            // restore set to the current instance.
            buttonCloseCoupon.Click += (o, e) =>
            {
                CopyDiscountCodeDialog.mDialog.Dismiss();
            };
            buttonCopyDiscountCode.Click += (o, e) =>
            {
                // The clip is labelled "discount code" and holds the code read from CouponManager;
                // the same code is read again for the text of the confirmation message.
                ClipboardManager clipboard = (ClipboardManager)Android.App.Application.Context.GetSystemService(Context.ClipboardService);
                ClipData clip = ClipData.NewPlainText("discount code", CouponManager.GetCouponCode(couponId));
                // The copied flag is updated before the clip is set, and the call takes no coupon
                // id.
                CouponManager.UpdateCouponCopiedFlag();
                clipboard.PrimaryClip = clip;
                MessageDialogService.ShowMessage(this.Context, StringResources.RS_COPIED_DISCOUNT_TITLE, StringResources.RS_DISCOUNT_CODE + " : " + CouponManager.GetCouponCode(couponId), StringResources.RS_OK, (ev, ob) =>
                {
                    // OK dismisses this dialog only if the static field still holds one.
                    if ( CopyDiscountCodeDialog.mDialog != null)
                    {
                        CopyDiscountCodeDialog.mDialog.Dismiss();
                    }
                });
            };
            // The image depends on the current UI language, chosen by the method below.
            imageViewHowToUse.SetImageResource(getHowToUseResourceId());

            builder.SetView(mContentView);
            return builder.Create();
        }

        /// <summary>
        /// Maps the current language string to its how-to-use image: "de" gives de_on_1, while any
        /// string without a case, e.g. "ja", falls back to en_on_1.
        /// </summary>
        private int getHowToUseResourceId()
        {
            switch (CommonUtils.GetCurrentLanguage())
            {
                case "fr":
                    return Resource.Drawable.fr_on_1;
                case "es":
                    return Resource.Drawable.es_on_1;
                case "de":
                    return Resource.Drawable.de_on_1;
                case "it":
                    return Resource.Drawable.it_on_1;
                case "nl":
                    return Resource.Drawable.nl_on_1;
                case "pt":
                    return Resource.Drawable.pt_on_1;
                case "da":
                    return Resource.Drawable.da_on_1;
                case "fi":
                    return Resource.Drawable.fi_on_1;
                case "no":
                    return Resource.Drawable.no_on_1;
                case "sv":
                    return Resource.Drawable.sv_on_1;
                default:
                    return Resource.Drawable.en_on_1;
            }
        }
    }
}

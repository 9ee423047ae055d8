/*
 * Shows a modal dialog that asks the user to allow supply-information registration for one
 * printer, runs the registration through BOCRegisterUtil, and reports the outcome. ShowDialog
 * stores the serial number and completion action in static fields, which OnCreate, OnCreateDialog
 * and the button handlers read later; the static mDialog is what every handler dismisses. OnCreate
 * inflates the layout and finds the views, and OnCreateDialog wires the buttons and creates the
 * util with RegistrationFinished as its callback. OnResume shows the confirmation screen only
 * while the util reports stateNone. setUIComponent switches between confirmation, progress,
 * success and two error screens, and RegistrationFinished picks one from the result code while
 * logging an analytics event.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using NordeRex.Resources.Strings;
using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using NordeRexSharedProject.Services;
using Firebase.Analytics;
using Android.Widget;
using System.Collections.Generic;
using NordeRex.LorveMex.Services;
using Android.Content;
using StringResources = NordeRex.Resources.Strings.Resources;

namespace NordeRex.LorveMex
{
    /// <summary>
    /// BOC登録ダイアログクラスです。
    /// </summary>
	public class BocRegisterDialog : DialogFragment
    {
        /// <summary>
        /// BOC登録ダイアログのダイアログ状態を表します。
        /// </summary>
        private enum Status
        {
            /// <summary>
            /// (サプライ情報取得許可確認状態)
            /// </summary>
            Confirmation,

            /// <summary>
            /// (サプライ情報取得許可実行中状態)
            /// </summary>
            Registering,

            /// <summary>
            /// (登録完了状態)
            /// </summary>
            Success,

            /// <summary>
            /// (登録失敗状態 Try Again)
            /// </summary>
            ErrorRetry,

            /// <summary>
            /// (登録失敗状態 Close)
            /// </summary>
            ErrorClose,
        };

        /// <summary>
        /// ダイアログの状態
        /// </summary>
        private Status currentState = Status.Confirmation;

        /// <summary>
        /// TAG名定義
        /// </summary>
        private static readonly string TAG_BOC_REGISTER_DIALOG = "boc.register.dialog.tag";
        /// <summary>
        /// ダイアログクラス
        /// </summary>
        private static DialogFragment mDialog;

        /// <summary>
        /// プリンシリアル番号。
        /// </summary>
        private static string serialNumber;

        /// <summary>
        /// 登録完了時の処理
        /// </summary>
        private static Action<string> finishAction;
        /// <summary>
        /// 表示画面クラス
        /// </summary>
        protected View mContentView;

        /// <summary>
        /// Buttons of the inflated layout; which of them can be seen depends on the state last
        /// passed to setUIComponent.
        /// </summary>
        private Button buttonContinue;
        private Button buttonRetry;
        private Button buttonClose;
        private Button buttonCancel;
        private Button buttonRegister;

        /// <summary>
        /// Confirm and error button groups, plus the title, message, image and spinner that
        /// setUIComponent rewrites for each state.
        /// </summary>
        private LinearLayout layoutConfirm;
        private LinearLayout layoutError;
        private TextView textTitle;
        private TextView textMessage;
        private ImageView imageProgress;
        private ProgressBar progressCircle;

        /// <summary>
        /// Created in OnCreateDialog, so OnResume and the button handlers depend on OnCreateDialog
        /// having run first.
        /// </summary>
        private BOCRegisterUtil registrationUtil;

        /// <summary>
        /// このダイアログを表示します。
        /// </summary>
        /// <param name="manager">マネージャ</param>
        /// <param name="action">有効化時実行アクション</param>
        public static void ShowDialog(FragmentManager manager, string serial, Action<string> action)
        {
            // Returns early if a dialog with this tag is already in the manager, so a second call
            // neither shows a second dialog nor overwrites the action and serial of the one
            // already there.
            if (manager.FindFragmentByTag(TAG_BOC_REGISTER_DIALOG) != null)
            {
                return;
            }
            // The action and serial are static, so they are shared by whichever instance is
            // showing and stay set until the next ShowDialog call replaces them.
            finishAction = action;
            mDialog = new BocRegisterDialog();
            mDialog.Show(manager, TAG_BOC_REGISTER_DIALOG);
            serialNumber = serial;
        }

        /// <summary>
        /// このダイアログが表示中か
        /// </summary>
        public static bool IsActive
        {
            // True only while the fragment exists, has built its Dialog and that Dialog is on
            // screen; false before the first ShowDialog and once the Dialog is gone.
            get { return (mDialog != null && mDialog.Dialog != null && mDialog.Dialog.IsShowing); }
        }

        /// <summary>
        /// ダイアログ生成時の処理です。
        /// </summary>
        /// <param name="savedInstanceState">前回の状態</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Views are inflated here, before OnCreateDialog, because that method sets their texts
            // and handlers and passes mContentView to the AlertDialog builder.
            mContentView = LayoutInflater.From(Activity).Inflate(Resource.Layout.boc_register_dialog, null);

            buttonContinue = mContentView.FindViewById<Button>(Resource.Id.ButtonContinue);
            buttonRetry = mContentView.FindViewById<Button>(Resource.Id.ButtonRetry);
            buttonClose = mContentView.FindViewById<Button>(Resource.Id.ButtonClose);
            buttonCancel = mContentView.FindViewById<Button>(Resource.Id.ButtonCancel);
            buttonRegister = mContentView.FindViewById<Button>(Resource.Id.ButtonRegister);
            layoutConfirm = mContentView.FindViewById<LinearLayout>(Resource.Id.layout_confirm);
            layoutError = mContentView.FindViewById<LinearLayout>(Resource.Id.layout_error);
            textTitle = mContentView.FindViewById<TextView>(Resource.Id.textTitle);
            textMessage = mContentView.FindViewById<TextView>(Resource.Id.textMessage);
            imageProgress = mContentView.FindViewById<ImageView>(Resource.Id.imageProgress);
            progressCircle = mContentView.FindViewById<ProgressBar>(Resource.Id.progress_circle);

            // After a process or config restore the registration cannot be resumed, so the
            // caller's action, if it is still set (not after the process was killed), is run and
            // the dialog closes straight away.
            if (savedInstanceState != null)
            {
                // The static field is pointed at this new instance so that the dismiss below, and
                // any later handler, act on it rather than on the old one.
                mDialog = this;
                finishAction?.Invoke(serialNumber);
                // Asks MessageDialogService to close its message before this dialog goes away; the
                // Close button can open such a message on top of this dialog.
                MessageDialogService.CloseMessage();
                mDialog.Dismiss();
            }
        }

        /// <summary>
        /// Defers to the base; the visible content is the AlertDialog built in OnCreateDialog.
        /// </summary>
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

            //画面外タップを無効にする
            this.Cancelable = false;

            // RegistrationFinished is the callback, so the result of every Execute call comes back
            // through it and selects the next screen; the same network service is given to the
            // util and to its DeviceAccessUtil.
            registrationUtil = new BOCRegisterUtil(RegistrationFinished, NetworkReachabilityService.Instance, new DeviceAccessUtil(NetworkReachabilityService.Instance), 3000);
            buttonContinue.Text = StringResources.BUTTON_TITLE_CONTINUE;
            // Continue is only made visible in the Success state; it hands the serial to the
            // caller's action and then dismisses.
            buttonContinue.Click += (o, e) =>
            {
                finishAction(serialNumber);
                BocRegisterDialog.mDialog.Dismiss();
            };
            buttonRetry.Text = StringResources.BUTTON_TITLE_RETRY;
            // Retry repeats the Register flow without the start analytics event: show the progress
            // screen, look the printer up again by serial, and dismiss without calling the action
            // if it is no longer found.
            buttonRetry.Click += (o, e) =>
            {
                setUIComponent(Status.Registering);
                var item = PrinterDataManager.GetMachineInformation(serialNumber);
                if (item != null)
                {
                    registrationUtil.Execute(item.IPAddress, item.DeviceSerialNumber);
                }
                else
                {
                    BocRegisterDialog.mDialog.Dismiss();
                }
            };
            buttonClose.Text = StringResources.BUTTON_TITLE_TRY_LATER;
            // Close reads as try later. From ErrorRetry it first asks for confirmation and only
            // the Yes button runs the drop action; from any other state, such as ErrorClose, the
            // drop action runs at once.
            buttonClose.Click += (o, e) =>
            {
                EventHandler<Android.Content.DialogClickEventArgs> confirmedAction = (ob, ev) =>
                {
                    AnalyticsService.Instance.LogEvent(AnalyticsServiceBase.EventId_BOC_Registration_Drop);
                    finishAction(serialNumber);
                    BocRegisterDialog.mDialog.Dismiss();
                };
                if (currentState == Status.ErrorRetry)
                {
                    MessageDialogService.ShowMessage(this.Context, "", StringResources.RS_CONFIRMATION_STOP_REGISTERING, StringResources.RS_YES, confirmedAction, StringResources.RS_NO, null);
                }
                else
                {
                    // The handler does not read its arguments, so null event args are passed when
                    // it is run directly.
                    confirmedAction(o, null);
                }
            };
            buttonCancel.Text = StringResources.RS_CANCEL;
            // Cancel, in the confirmation group, logs the cancel event and dismisses without
            // calling the caller's action.
            buttonCancel.Click += (o, e) =>
            {
                AnalyticsService.Instance.LogEvent(AnalyticsServiceBase.EventId_BOC_Registration_Cancel);
                BocRegisterDialog.mDialog.Dismiss();
            };
            buttonRegister.Text = StringResources.RS_REGISTER;
            // Register logs the start event, shows the progress screen before the lookup, then
            // starts registration with the printer's stored IP address and serial; the result
            // arrives later in RegistrationFinished.
            buttonRegister.Click += (o, e) =>
            {
                AnalyticsService.Instance.LogEvent(AnalyticsServiceBase.EventId_BOC_Registration_Start);
                setUIComponent(Status.Registering);
                var item = PrinterDataManager.GetMachineInformation(serialNumber);
                if (item != null)
                {
                    registrationUtil.Execute(item.IPAddress, item.DeviceSerialNumber);
                }
                else
                {
                    BocRegisterDialog.mDialog.Dismiss();
                }
            };

            // The dialog body is the layout inflated in OnCreate, with the texts and handlers set
            // above.
            builder.SetView(mContentView);
            return builder.Create();
        }

        /// <summary>
        /// ダイアログ有効化時の処理
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            // Only while the util reports stateNone is the confirmation screen shown; in any other
            // util state the screen last set by setUIComponent stays as it was when the dialog
            // resumes.
            if (registrationUtil.CurrentState == BOCRegisterUtil.ManagerState.stateNone)
            {
                setUIComponent(Status.Confirmation);
            }
        }

        /// <summary>
        /// Records the state, which the Close handler reads, and sets visibility, image and texts
        /// for it; errorCode is read only by the two error states, and its default E00000 serves
        /// the others.
        /// </summary>
        private void setUIComponent(Status status, ErrorCode errorCode = ErrorCode.E00000)
        {
            currentState = status;
            switch (status)
            {
                case Status.Confirmation:
                    buttonContinue.Visibility = ViewStates.Gone;
                    layoutError.Visibility = ViewStates.Gone;
                    layoutConfirm.Visibility = ViewStates.Visible;
                    imageProgress.SetImageResource(Resource.Drawable.app_icon);
                    progressCircle.Visibility = ViewStates.Invisible;
                    textTitle.Text = StringResources.BOC_REGISTRATION_CONFIRMATION_TITLE;
                    textMessage.Text = StringResources.BOC_REGISTRATION_CONFIRMATION_MESSAGE;
                    break;
                case Status.Registering:
                    // Invisible rather than Gone keeps the hidden groups' space in the layout
                    // while the spinner runs.
                    buttonContinue.Visibility = ViewStates.Invisible;
                    layoutError.Visibility = ViewStates.Invisible;
                    layoutConfirm.Visibility = ViewStates.Invisible;
                    imageProgress.SetImageResource(Resource.Drawable.boc_registering);
                    progressCircle.Visibility = ViewStates.Visible;
                    textTitle.Text = StringResources.BOC_REGISTERING_TITLE;
                    textMessage.Text = StringResources.BOC_REGISTERING_MESSAGE;
                    break;
                case Status.Success:
                    buttonContinue.Visibility = ViewStates.Visible;
                    layoutError.Visibility = ViewStates.Gone;
                    layoutConfirm.Visibility = ViewStates.Gone;
                    imageProgress.SetImageResource(Resource.Drawable.boc_register_ok);
                    progressCircle.Visibility = ViewStates.Invisible;
                    textTitle.Text = StringResources.BOC_REGISTERED_TITLE;
                    textMessage.Text = StringResources.BOC_REGISTERED_MESSAGE;
                    break;
                case Status.ErrorRetry:
                    buttonContinue.Visibility = ViewStates.Gone;
                    layoutError.Visibility = ViewStates.Visible;
                    layoutConfirm.Visibility = ViewStates.Gone;
                    imageProgress.SetImageResource(Resource.Drawable.boc_register_error);
                    progressCircle.Visibility = ViewStates.Invisible;
                    // Texts come from the failing code rather than from fixed resources;
                    // ErrorClose does the same below.
                    textTitle.Text = errorCode.GetTitle();
                    textMessage.Text = errorCode.GetMessage();
                    break;
                // Unlike ErrorRetry, this state hides Retry and shows Close, so the error group
                // offers only Close.
                case Status.ErrorClose:
                    buttonContinue.Visibility = ViewStates.Gone;
                    layoutError.Visibility = ViewStates.Visible;
                    buttonRetry.Visibility = ViewStates.Gone;
                    buttonClose.Visibility = ViewStates.Visible;
                    imageProgress.SetImageResource(Resource.Drawable.boc_register_error);
                    progressCircle.Visibility = ViewStates.Invisible;
                    textTitle.Text = errorCode.GetTitle();
                    textMessage.Text = errorCode.GetMessage();
                    break;
            }
        }

        /// <summary>
        /// BOC登録完了時の処理
        /// </summary>
        /// <param name="result">登録結果のエラーコード</param>
        public void RegistrationFinished(ErrorCode result)
        {
            // Example: E00000 logs success and shows the Continue screen; E00008 or E00020 log an
            // error and show the screen without Retry; any other code, such as E00003, logs an
            // error and offers Retry.
            switch (result)
            {
                case ErrorCode.E00000:
                    AnalyticsService.Instance.LogEvent(AnalyticsServiceBase.EventId_BOC_Registration_Success);
                    this.setUIComponent(Status.Success);
                    break;
                case ErrorCode.E00008:  //プリンタ認証エラー。ローカル認証モードがオンの場合にも来ます。サポートページへ案内
                case ErrorCode.E00020:  //デバイストークン取得失敗
                    AnalyticsService.Instance.LogEvent(AnalyticsServiceBase.EventId_BOC_Registration_Error, getFirebaseErrorCodeParams(result));
                    this.setUIComponent(Status.ErrorClose, result);
                    break;
                default:
                    AnalyticsService.Instance.LogEvent(AnalyticsServiceBase.EventId_BOC_Registration_Error, getFirebaseErrorCodeParams(result));
                    this.setUIComponent(Status.ErrorRetry, result);
                    break;
            }

        }

        /// <summary>
        /// Builds the two analytics parameters: the enum name of the code, e.g. "E00020", and the
        /// model name of the printer found by the static serial, or an empty string if no printer
        /// is found.
        /// </summary>
        private Dictionary<string, object> getFirebaseErrorCodeParams(ErrorCode code)
        {
            //firebaseアナリティクス送信パラメータ
            var param = new Dictionary<string, object>();
            param.Add(AnalyticsServiceBase.ParamId_Error_Code, code.ToString());
            var item = PrinterDataManager.GetMachineInformation(serialNumber);
            param.Add(AnalyticsServiceBase.ParamId_Model, item != null ? item.ModelName : "");
            return param;
        }
    }
}

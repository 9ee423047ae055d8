/*
 * Shows alert dialogs through one static slot, messageDialog, which holds the last dialog shown.
 * Each ShowMessage call returns without doing anything while that dialog is showing, so later
 * requests are dropped rather than queued. The error and update helpers only look up title and
 * message text and pass them to ShowMessage. Other code reads the slot to learn whether a dialog
 * is up.
 */
using System;
using Android.Content;
using Android.Support.V7.App;

using NordeRex.Resources.Strings;

using NordeRexSharedProject.Models;

namespace NordeRex.LorveMex
{
    class MessageDialogService
    {
        /// <summary>
        /// Public so other screens can test IsShowing. CloseMessage dismisses the dialog but leaves
        /// the reference in place, and its IsShowing then reads false.
        /// </summary>
        public static Android.Support.V7.App.AlertDialog messageDialog;
        /// <summary>
        /// メッセージダイアログを表示する.
        /// </summary>
        /// <param name="context">呼び出し元.</param>
        /// <param name="title">タイトル.</param>
        /// <param name="message">メッセージ.</param>
        /// <param name="OKTitle">[OK]ボタンの文字列.</param>
        /// <param name="OKAction">[OK]押下時の動作.</param>
        public static void ShowMessage(Context context, string title, string message, string OKTitle, EventHandler<DialogClickEventArgs> OKAction = null)
        {
            if (messageDialog != null && messageDialog.IsShowing)
            {
                return;
            }

            var builder = new AlertDialog.Builder(context, Resource.Style.AlertDialogStyle);
            builder.SetTitle(title);
            builder.SetMessage(message);
            // Not cancelable, so Back or a tap outside cannot close it; only a button does.
            builder.SetCancelable(false);
            if( OKAction != null )
            {
                builder.SetPositiveButton(OKTitle, OKAction);
            } else
            {
                // An empty handler still adds the button, and a click on it dismisses the dialog.
                builder.SetPositiveButton(OKTitle, (o, e) => { });
            }
            messageDialog = builder.Show();
        }

        public static void ShowMessage(Context context, string title, string message, string OKTitle, EventHandler<DialogClickEventArgs> OKAction, string CancelTitle, EventHandler<DialogClickEventArgs> CancelAction)
        {
            if (messageDialog != null && messageDialog.IsShowing)
            {
                return;
            }

            var builder = new AlertDialog.Builder(context, Resource.Style.AlertDialogStyle);
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetCancelable(false);
            if (OKAction != null)
            {
                builder.SetPositiveButton(OKTitle, OKAction);
            }
            else
            {
                builder.SetPositiveButton(OKTitle, (o, e) => { });
            }

            // The negative button follows the same rule: a null action still yields a button that
            // only closes the dialog.
            if (CancelAction != null)
            {
                builder.SetNegativeButton(CancelTitle, CancelAction);
            }
            else
            {
                builder.SetNegativeButton(CancelTitle, (o, e) => { });
            }
            messageDialog = builder.Show();
        }

        /// <summary>
        /// エラーメッセージダイアログを表示する.
        /// </summary>
        /// <param name="context">呼び出し元.</param>
        /// <param name="code">エラーコード.</param>
        /// <param name="action">[OK]押下時の動作.</param>
        public static void ShowSimpleError(Context context, ErrorCode code, EventHandler<DialogClickEventArgs> action = null)
        {
            // Both the title and the message come from the error code through ErrorService.
            ShowMessage(context, ErrorService.Instance.GetTitle(code), ErrorService.Instance.GetMessage(code), NordeRex.Resources.Strings.Resources.RS_OK, action);
        }

        public static void ShowSimpleError(Context context, string message, EventHandler<DialogClickEventArgs> action = null)
        {
            ShowMessage(context, NordeRex.Resources.Strings.Resources.RS_ERROR, message, NordeRex.Resources.Strings.Resources.RS_OK, action);
        }

        /// <summary>
        ///  アップデートエラーダイアログを表示する
        /// </summary>
        /// <param name="context">表示元</param>
        /// <param name="action">アクション</param>
        public static void ShowUpdateError(Context context, EventHandler<DialogClickEventArgs> action)
        {
            // Uses the fixed code E00023 for the text, with an update button whose action the
            // caller supplies.
            ShowMessage(context, ErrorService.Instance.GetTitle(ErrorCode.E00023), ErrorService.Instance.GetMessage(ErrorCode.E00023), NordeRex.Resources.Strings.Resources.BUTTON_TITLE_UPDATE, action);
        }

        public static void CloseMessage()
        {
            if (messageDialog != null)
            {
                messageDialog.Dismiss();
            }
        }
    }
}

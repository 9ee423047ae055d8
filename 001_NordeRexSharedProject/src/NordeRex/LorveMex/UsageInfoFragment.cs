/*
 * Settings screen for sending usage information. It shows the explanation and a switch that starts
 * at the stored GA agreement. Each toggle stores the new value through StorageDataDao together
 * with the analytics service.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using NordeRex.Resources.Strings;
using NordeRex.LorveMex.Services;
using NordeRexSharedProject;

namespace NordeRex.LorveMex
{
    /// <summary>
    /// 利用状況送信設定画面Fragment.
    /// </summary>
    public class UsageInfoFragment : Android.Support.V4.App.Fragment
    {
        private Android.Widget.Switch switchSendInformation;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.FragmentUsageInfo, container, false);

            Activity.Title = NordeRex.Resources.Strings.Resources.RS_USAGE_INFO;
            // メッセージ
            var textExplanation = view.FindViewById<TextView>(Resource.Id.UsageInfo_ExplanationText);
            textExplanation.Text = NordeRex.Resources.Strings.Resources.RS_USAGE_INFO_EXPLANATION;

            // 利用状況送信スイッチのラベル
            var textSendInformation = view.FindViewById<TextView>(Resource.Id.UsageInfo_SendInformationText);
            textSendInformation.Text = NordeRex.Resources.Strings.Resources.RS_SEND_INFORMATION_TO_GA;

            switchSendInformation = view.FindViewById<Android.Widget.Switch>(Resource.Id.UsageInfo_SendInformationSwitch);
            // Checked is set before the handler is attached, so showing the stored value writes
            // nothing back.
            switchSendInformation.Checked = StorageDataDao.GetGAAgree();

            // Stores the choice and turns analytics sending on or off with it.
            switchSendInformation.CheckedChange += (o, e) =>
            {
                // Reads Checked through the field, which holds the switch of the most recently
                // created view.
                StorageDataDao.SetGAAgree(switchSendInformation.Checked, AnalyticsService.Instance);
            };

            return view;
        }
    }
}

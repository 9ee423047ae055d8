/*
 * Device management screen: it lists the devices held in PrinterDataManager's static store and
 * lets the user remove one. Each row's delete button passes that row's serial number to
 * onDeleteClick. onDeleteClick asks for confirmation only for a device registered for
 * notifications, then calls removeDevice. removeDevice awaits PrinterDataManager.RemoveMyDevice
 * and refreshes the list. The adapter keeps no copy of the devices: Count and GetView read
 * GetDevices() on every call, so NotifyDataSetChanged after a removal is what brings the rows in
 * line with the store.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using NordeRex.Resources.Strings;
using NordeRex.LorveMex.Services;
using NordeRexSharedProject;
using NordeRexSharedProject.Models;
using StringResources = NordeRex.Resources.Strings.Resources;

namespace NordeRex.LorveMex
{
    /// <summary>
    /// 機器管理画面Fragment. Lists the shown devices with a delete button each.
    /// </summary>
    public class MachineListFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// True while a device is being removed; InformationActivity ignores Back meanwhile.
        /// </summary>
        public static bool isLoading = false;

        /// <summary>
        /// Built anew on each OnCreateView, with the same singleton services that MainActivity
        /// passes to its own manager.
        /// </summary>
        private PrinterDataManager printerManager;
        private DeviceListAdapter deviceAdapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            printerManager = new PrinterDataManager(NetworkReachabilityService.Instance, new DeviceAccessUtil(NetworkReachabilityService.Instance), AnalyticsService.Instance);

            Activity.Title = StringResources.RS_MANAGE_DEVICES;
            View view = inflater.Inflate(Resource.Layout.FragmentMachineList, container, false);
            var textExplanation = view.FindViewById<TextView>(Resource.Id.MachineList_ExplanationText);
            textExplanation.Text = StringResources.RS_MANAGE_DEVICE_EXPLANATION;

            ListView listView = view.FindViewById<ListView>(Resource.Id.MachineList_ListView);
            // Created only after the view is inflated, which requires the fragment to be attached,
            // because the adapter's constructor reads the inflater from fragment.Activity.
            deviceAdapter = new DeviceListAdapter(this);
            listView.Adapter = deviceAdapter;
            return view;
        }

        /// <summary>
        /// 削除ボタン押下時の処理. A device registered for notifications asks first.
        /// </summary>
        private void onDeleteClick(string serialNumber)
        {
            if (PrinterDataManager.IsMyRegisteredDevice(serialNumber))
            {
                // Yes removes the device. No passes a null handler, so the dialog only closes and
                // the device stays.
                MessageDialogService.ShowMessage(this.Activity, "", StringResources.BOC_UNREGISTRATION_CONFIRMATION_MESSAGE, StringResources.RS_YES, (o, e) =>
                {
                    removeDevice(serialNumber);
                }, StringResources.RS_NO, null);
            }
            else
            {
                removeDevice(serialNumber);
            }
        }

        /// <summary>
        /// 機器を削除して一覧を更新する
        /// </summary>
        private async Task removeDevice(string serialNumber)
        {
            // isLoading is set before the await and cleared after it, so it stays true for the
            // whole asynchronous removal.
            isLoading = true;
            var error = await printerManager.RemoveMyDevice(serialNumber);
            isLoading = false;
            // The list is refreshed whether the removal succeeded or not, since Count and GetView
            // read the store again.
            deviceAdapter.NotifyDataSetChanged();

            // E00000 is the success code; any other code is shown in an error dialog with that
            // code.
            if (error != ErrorCode.E00000)
            {
                MessageDialogService.ShowSimpleError(this.Activity, error);
            }
        }

        /// <summary>
        /// A row per device of PrinterDataManager.GetDevices(), read each time a row binds.
        /// </summary>
        private class DeviceListAdapter : BaseAdapter
        {
            private MachineListFragment mFragment;
            private LayoutInflater mInflater;

            public DeviceListAdapter(MachineListFragment fragment)
            {
                mFragment = fragment;
                mInflater = fragment.Activity.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            }

            public override int Count
            {
                // Read from the store on each call, so after NotifyDataSetChanged the count
                // follows removals.
                get { return PrinterDataManager.GetDevices().Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                // No row is looked up by item; GetView reads the device from GetDevices() by
                // position instead.
                return null;
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                DeviceRowViewHolder holder;
                if (convertView == null)
                {
                    holder = new DeviceRowViewHolder();
                    convertView = mInflater.Inflate(Resource.Layout.MachineListRow, null);
                    holder.textModelName = convertView.FindViewById<TextView>(Resource.Id.MachineList_ModelNameText);
                    holder.textSerialNumber = convertView.FindViewById<TextView>(Resource.Id.MachineList_SerialNumberText);
                    var deleteButton = convertView.FindViewById<ImageButton>(Resource.Id.MachineList_DeleteButton);
                    // Added once per view; it deletes the device the view shows now.
                    deleteButton.Click += (o, e) => { mFragment.onDeleteClick(holder.serialNumber); };
                    convertView.Tag = holder;
                }
                else
                {
                    holder = convertView.Tag as DeviceRowViewHolder;
                }

                // position is below Count, which is taken from the same GetDevices() list.
                MachineInformation item = PrinterDataManager.GetDevices()[position];
                // Writing serialNumber on every bind keeps the once-added delete handler aimed at
                // the current row. For example, a view first made for position 0 and reused for
                // position 3 deletes the serial of device 3.
                holder.serialNumber = item.DeviceSerialNumber;
                holder.textModelName.Text = item.ModelName;
                holder.textSerialNumber.Text = item.DeviceSerialNumber;

                return convertView;
            }

            private class DeviceRowViewHolder : Java.Lang.Object
            {
                public string serialNumber;
                public TextView textModelName;
                public TextView textSerialNumber;
            }
        }
    }
}

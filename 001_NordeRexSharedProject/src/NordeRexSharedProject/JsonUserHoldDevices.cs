/*
 * JSON record for the stored device list: serial number, product name and mono flag per device.
 */
namespace NordeRexSharedProject
{
	// ユーザーが保持するデバイス情報
	public class JsonUserHoldDevices
	{
		public JsonDeviceInfo[] devices { get; set; }
	}

	// デバイス情報
	public class JsonDeviceInfo
	{
		public string serial_number { get; set; }
		public string product_name { get; set; }
        public bool mono { get; set; }
	}
}

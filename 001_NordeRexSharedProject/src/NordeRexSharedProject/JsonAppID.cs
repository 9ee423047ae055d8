namespace NordeRexSharedProject
{
	// Norderex保存用JSON
	public class JsonAppSetting
	{
		/// <summary>
		/// Only 1 means agreed, in GetEulaAgree.
		/// </summary>
		public int eula_agree { get; set; }	// 0 or 1
	}

	// Google Analytics設定情報
	public class JsonGASetting
	{
        public int ga_agree { get; set; }	// 0 or 1
	}

	// アプリケーション情報
	public class JsonAppID
	{
		/// <summary>
		/// Stored encrypted as a whole JSON text.
		/// </summary>
		public string app_id { get; set; }	// Norderex Id
	}
}

/*
 * JSON records read and written by StorageDataDao: a guidance-shown flag, per-type agreement
 * states keyed by offer_type, and a string array of serial numbers already seen.
 */
namespace NordeRexSharedProject
{
	// ガイダンス情報
	public class JsonGuidanceSetting
	{
		public bool shown { get; set; }
	}

    // 利用規約情報
    public class JsonAllAgreements
    {
        public JsonAgreeSetting[] agreements { get; set; }
    }

    public class JsonAgreeSetting
    {
        public string offer_type { get; set; }
        public bool informed { get; set; }
        public bool agreed_new { get; set; }
        public bool agreed_now { get; set; }
    }

    public class JsonSeenDevices
    {
        public string[] devices { get; set; }
    }
}

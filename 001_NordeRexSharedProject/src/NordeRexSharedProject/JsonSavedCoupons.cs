/*
 * JSON-shaped records for saved coupons: a wrapper holding an array of entries, each with text
 * fields, start and end as long values, a ratio and a read flag.
 */
namespace NordeRexSharedProject
{
    // クーポン情報
    public class JsonSavedCoupons
    {
        public JsonSavedCouponInfo[] coupons { get; set; }
    }

    // クーポン情報
    public class JsonSavedCouponInfo
    {
        public string id { get; set; }
        public string code { get; set; }
        public string title { get; set; }
        public string message { get; set; }
        public long start { get; set; }
        public long end { get; set; }
        public string country { get; set; }
        public int ratio { get; set; }
        public bool read { get; set; }
    }
}

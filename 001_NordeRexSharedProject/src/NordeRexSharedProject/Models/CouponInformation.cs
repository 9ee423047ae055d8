/*
 * Model for one coupon with the same fields as JsonSavedCouponInfo, except that start and end are
 * DateTime values and the read flag is named AlreadyRead.
 */
using System;

// 単品クーポン情報
namespace NordeRexSharedProject.Models
{
	public class CouponInformation
	{
		public string Id { get; set;}
        public string Code { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
		public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Country { get; set; }
        public int Ratio { get; set; }
        public bool AlreadyRead { get; set; }
	}
}

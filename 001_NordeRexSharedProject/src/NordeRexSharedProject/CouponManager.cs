/*
 * Keeps one static, process-wide list of coupons that every CouponManager instance and static
 * method shares, and answers queries about it by coupon Id, where the Id is the coupon code
 * followed by the country. GetCouponList loads coupons from the server once a parse succeeds,
 * merging them into the list. The AddCoupon overloads push a coupon onto the front of the list,
 * replacing any coupon with the same Id. Expired coupons are pruned lazily by the list and
 * top-coupon queries and by AddCoupon, not by the per-Id getters. A separate flag records whether
 * a coupon was copied shortly after a notification launch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NordeRexSharedProject.Models;
using NordeRexSharedProject.Interfaces;

namespace NordeRexSharedProject
{
    public class CouponManager
    {
        /// <summary>
        /// Returns the Ids of coupons whose start time has passed, in list order, after pruning
        /// expired ones; with no network or a failed fetch it falls back to whatever the static
        /// list already holds.
        /// </summary>
        public async System.Threading.Tasks.Task<List<string>> GetCouponList(INetworkReachability nw = null)
        {
            // The server is asked again on every call until one response parses, because
            // getFromServer only becomes true on a successful parse.
            if (getFromServer == false)
            {
                await getCouponsFromServer(nw);
            }

            removeExpiredCoupon();

            List<string> couponsKeyList = new List<string>();
            foreach (var coupon in mCoupons)
            {
                if (coupon.StartTime <= DateTime.UtcNow)
                {
                    couponsKeyList.Add(coupon.Id);
                }
            }
            return couponsKeyList;
        }

        /// <summary>
        /// Static, so the list and the fetch flag outlive any single CouponManager and are seen by
        /// the static methods below.
        /// </summary>
        private static List<CouponInformation> mCoupons = new List<CouponInformation>();
        private static bool getFromServer = false;

        private async System.Threading.Tasks.Task getCouponsFromServer(INetworkReachability nw)
        {
            // A null nw counts as offline, so calling GetCouponList() with no argument never
            // reaches the server.
            if (nw != null && nw.IsNetworkAvailable())
            {
                var util = new EBISAccessUtil();
                var result = await util.GetAvailableCoupons(StorageDataDao.GetAppId());
                if (result.Item1 == ErrorCode.E00000 && !string.IsNullOrEmpty(result.Item2))
                {
                    var jsonobj = NordeRex.Resources.JsonHelper.GetObjectFromJsonString<JsonCouponsList>(result.Item2);
                    // Item2 carries the parse error, so the coupons are merged only when it is
                    // null.
                    if (jsonobj.Item2 == null)
                    {
                        getFromServer = true;
                        foreach (var info in jsonobj.Item1.coupons)
                        {
                            // Coupons are matched on code plus country, e.g. code "ABC" with
                            // country "JP" gives Id "ABCJP".
                            var sameCoupon = mCoupons.Where(n => n.Id.Equals(info.couponCode + info.country)).FirstOrDefault();
                            if (sameCoupon == null)
                            {
                                // New server coupons are appended to the end, so coupons added
                                // locally through AddCoupon, which go to the front, stay ahead of
                                // them in GetTopCoupon.
                                mCoupons.Add(new CouponInformation
                                {
                                    Id = info.couponCode + info.country,
                                    Code = info.couponCode,
                                    Title = info.title,
                                    Message = info.body,
                                    StartTime = DateTimeOffset.FromUnixTimeSeconds(info.startTime).UtcDateTime,
                                    EndTime = DateTimeOffset.FromUnixTimeSeconds(info.endTime).UtcDateTime,
                                    Country = info.country,
                                    Ratio = info.ratio,
                                    AlreadyRead = false
                                });
                            }
                            else
                            {
                                // An existing coupon keeps its Code, Country and AlreadyRead, so a
                                // refresh does not mark a coupon unread again.
                                sameCoupon.Title = info.title;
                                sameCoupon.Message = info.body;
                                sameCoupon.StartTime = DateTimeOffset.FromUnixTimeSeconds(info.startTime).UtcDateTime;
                                sameCoupon.EndTime = DateTimeOffset.FromUnixTimeSeconds(info.endTime).UtcDateTime;
                                sameCoupon.Ratio = info.ratio;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the first already-started coupon in list order, which favours the most recently
        /// added one; returns an empty string if none has started.
        /// </summary>
        public static string GetTopCoupon()
        {
            removeExpiredCoupon();

            foreach (var coupon in mCoupons)
            {
                if (coupon.StartTime <= DateTime.UtcNow)
                {
                    return coupon.Id;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Parses Unix-second strings and a ratio string, then delegates to the DateTime overload.
        /// </summary>
        public static string AddCoupon(string code, string title, string message, string start, string end, string country, string ratio)
        {
            DateTime startTime;
            if (long.TryParse(start, out long s))
            {
                // FromUnixTimeSeconds throws for values outside the DateTimeOffset range, so
                // out-of-range numbers get the same fallback as unparseable text.
                try
                {
                    startTime = DateTimeOffset.FromUnixTimeSeconds(s).UtcDateTime;
                }
                catch
                {
                    // A bad start time falls back to CommonUtils.MaxDateTime.
                    startTime = CommonUtils.MaxDateTime;
                }
            }
            else
            {
                startTime = CommonUtils.MaxDateTime;
            }

            DateTime endTime;
            if (long.TryParse(end, out long e))
            {
                try
                {
                    endTime = DateTimeOffset.FromUnixTimeSeconds(e).UtcDateTime;
                }
                catch
                {
                    // A bad end time falls back to CommonUtils.MinDateTime, and the expiry check
                    // in the DateTime overload then decides whether the coupon is kept.
                    endTime = CommonUtils.MinDateTime;
                }
            }
            else
            {
                endTime = CommonUtils.MinDateTime;
            }

            // A missing or non-numeric ratio becomes 0.
            if (!int.TryParse(ratio, out int ratioResult))
            {
                ratioResult = 0;
            }

            return AddCoupon(code, title, message, startTime, endTime, country, ratioResult);
        }

        /// <summary>
        /// Returns the new coupon's Id, or an empty string when the end time is already past.
        /// </summary>
        public static string AddCoupon(string code, string title, string message, DateTime start, DateTime end, string country, int ratio)
        {
            removeExpiredCoupon();
            // If the coupon is already ended, ignore it.
            if (end < DateTime.UtcNow)
            {
                return string.Empty;
            }

            // If there's any coupon having the same code, remove it first.
            var sameCoupon = mCoupons.Where(n => n.Id.Equals(code + country)).FirstOrDefault();
            // Removing the old entry first keeps Ids unique, and it resets AlreadyRead to false
            // because a fresh object replaces the old one.
            if (sameCoupon != null)
            {
                mCoupons.Remove(sameCoupon);
            }

            var coupon = new CouponInformation
            {
                Id = code + country,
                Code = code,
                Title = title,
                Message = message,
                StartTime = start,
                EndTime = end,
                Country = country,
                Ratio = ratio,
                AlreadyRead = false
            };
            // Inserting at index 0 makes this coupon the first candidate for GetTopCoupon.
            mCoupons.Insert(0, coupon);
            return coupon.Id;
        }

        /// <summary>
        /// Each getter returns a default (an empty string, CommonUtils.MinDateTime or 0) for an
        /// unknown Id. It does not prune, so it can still return data for a coupon that has expired
        /// but has not yet been removed.
        /// </summary>
        public static string GetCouponTitle(string id)
        {
            var coupon = mCoupons.Where(n => n.Id.Equals(id)).FirstOrDefault();
            if (coupon != null)
            {
                return coupon.Title;
            }

            return string.Empty;
        }

        public static string GetCouponMessage(string id)
        {
            var coupon = mCoupons.Where(n => n.Id.Equals(id)).FirstOrDefault();
            if (coupon != null)
            {
                return coupon.Message;
            }

            return string.Empty;
        }

        public static DateTime GetCouponStartTime(string id)
        {
            var coupon = mCoupons.Where(n => n.Id.Equals(id)).FirstOrDefault();
            if (coupon != null)
            {
                return coupon.StartTime;
            }

            return CommonUtils.MinDateTime;
        }

        public static DateTime GetCouponExpiration(string id)
        {
            var coupon = mCoupons.Where(n => n.Id.Equals(id)).FirstOrDefault();
            if (coupon != null)
            {
                return coupon.EndTime;
            }

            return CommonUtils.MinDateTime;
        }

        public static string GetCouponCode(string id)
        {
            var coupon = mCoupons.Where(n => n.Id.Equals(id)).FirstOrDefault();
            if (coupon != null)
            {
                return coupon.Code;
            }

            return string.Empty;
        }

        public static int GetCouponRatio(string id)
        {
            var coupon = mCoupons.Where(n => n.Id.Equals(id)).FirstOrDefault();
            if (coupon != null)
            {
                return coupon.Ratio;
            }

            return 0;
        }

        /// <summary>
        /// A coupon whose EndTime equals the current UTC time exactly is kept; only strictly
        /// earlier end times are removed.
        /// </summary>
        private static void removeExpiredCoupon()
        {
            if (mCoupons.Count == 0)
            {
                return;
            }
            mCoupons.RemoveAll(x => x.EndTime < DateTime.UtcNow);
        }

        public enum CouponCopiedFrom
        {
            InkNotification = 0,
            CouponNotification = 1,
            Normal = 2,
            NotCopied = 3
        }

        /// <summary>
        /// Holds how the last coupon copy was triggered until ClearCouponCopiedFlag resets it to
        /// NotCopied.
        /// </summary>
        public static CouponCopiedFrom CouponCopied { get; set; } = CouponCopiedFrom.NotCopied;

        /// <summary>
        /// Uses NotificationTimeManager's ten-minute window. A copy inside that window is
        /// attributed to the notification's type, and any other copy, or one with type None, counts
        /// as Normal.
        /// </summary>
        public static void UpdateCouponCopiedFlag()
        {
            if (NotificationTimeManager.IsStartFromNotification())
            {
                switch (NotificationTimeManager.CurrentNotificationType)
                {
                    case NotificationTimeManager.NotificationType.Ink:
                        CouponCopied = CouponCopiedFrom.InkNotification;
                        break;
                    case NotificationTimeManager.NotificationType.Coupon:
                        CouponCopied = CouponCopiedFrom.CouponNotification;
                        break;
                    default:
                        CouponCopied = CouponCopiedFrom.Normal;
                        break;
                }
            }
            else
            {
                CouponCopied = CouponCopiedFrom.Normal;
            }
        }

        public static void ClearCouponCopiedFlag()
        {
            CouponCopied = CouponCopiedFrom.NotCopied;
        }
    }
}

/*
 * Remembers when and what kind of notification last launched the app, so other code can ask
 * whether it is still within ten minutes of that launch.
 */
using System;

namespace NordeRexSharedProject
{
    class NotificationTimeManager
    {
        public enum NotificationType
        {
            Ink,
            Coupon,
            None
        }

        /// <summary>
        /// DateTime.MinValue means no notification, which makes the window check below false.
        /// </summary>
        private static DateTime notificatedTime = DateTime.MinValue;
        private const int NotificationEffectiveTime = 10; // minutes

        public static NotificationType CurrentNotificationType { get; private set; } = NotificationType.None;

        public static void UpdateNotificatedTime(NotificationType type)
        {
            notificatedTime = DateTime.Now;
            CurrentNotificationType = type;
        }

        public static void ClearNotificatedTime()
        {
            notificatedTime = DateTime.MinValue;
            CurrentNotificationType = NotificationType.None;
        }

        public static bool IsStartFromNotification()
        {
            // The check uses local time and is inclusive, e.g. notified at 12:00 and checked at
            // 12:10 still returns true.
            if(DateTime.Now - notificatedTime <= TimeSpan.FromMinutes(NotificationEffectiveTime))
            {
                return true;
            }

            return false;
        }
    }
}

// Stand-in for ToastNotifications, which no registry serves: how long toasts stay and how many
// are shown at once.
using System;

namespace ToastNotifications.Lifetime
{
    /// <summary>
    /// The most toasts shown at once.
    /// </summary>
    public class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count)
        {
            Count = count;
        }

        internal int Count { get; }

        public static MaximumNotificationCount FromCount(int count)
        {
            return new MaximumNotificationCount(count);
        }
    }

    /// <summary>
    /// Closes each toast after its lifetime, and the oldest when a new one would pass the
    /// maximum count.
    /// </summary>
    public class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            NotificationLifetime = notificationLifetime;
            MaximumCount = maximumNotificationCount.Count;
        }

        internal TimeSpan NotificationLifetime { get; }

        internal int MaximumCount { get; }
    }
}

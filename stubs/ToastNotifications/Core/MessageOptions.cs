// Stand-in for ToastNotifications, which no registry serves: how a toast behaves.
using System;

namespace ToastNotifications.Core
{
    public class MessageOptions
    {
        /// <summary>
        /// Whether the toast's lifetime stops while the mouse is over it.
        /// </summary>
        public bool FreezeOnMouseEnter { get; set; }

        /// <summary>
        /// Whether the toast has a button that closes it.
        /// </summary>
        public bool ShowCloseButton { get; set; }

        /// <summary>
        /// Called with the toast when it is clicked.
        /// </summary>
        public Action<NotificationBase> NotificationClickAction { get; set; }
    }
}

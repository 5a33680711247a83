// Stand-in for ToastNotifications, which no registry serves: the four kinds of message toast, told
// apart by colour.
using System.Windows.Media;
using ToastNotifications.Core;

namespace ToastNotifications.Messages
{
    public static class NotifierExtensions
    {
        public static void ShowInformation(this Notifier notifier, string message, MessageOptions displayOptions)
        {
            notifier.Show(message, Color.FromRgb(0x2F, 0x96, 0xB4), displayOptions);
        }

        public static void ShowSuccess(this Notifier notifier, string message, MessageOptions displayOptions)
        {
            notifier.Show(message, Color.FromRgb(0x51, 0xA3, 0x51), displayOptions);
        }

        public static void ShowWarning(this Notifier notifier, string message, MessageOptions displayOptions)
        {
            notifier.Show(message, Color.FromRgb(0xF8, 0x94, 0x06), displayOptions);
        }

        public static void ShowError(this Notifier notifier, string message, MessageOptions displayOptions)
        {
            notifier.Show(message, Color.FromRgb(0xBD, 0x36, 0x2F), displayOptions);
        }
    }
}

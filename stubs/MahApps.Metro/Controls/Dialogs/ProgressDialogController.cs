// Stand-in for MahApps.Metro, which no registry serves: the controller of a shown progress dialog,
// callable from any thread.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Changes a shown progress dialog's message, progress and cancel button, and closes it.
    /// </summary>
    public class ProgressDialogController
    {
        private readonly StackPanel dialog;
        private readonly TextBlock message;
        private readonly ProgressBar progress = new ProgressBar { Minimum = 0, Maximum = 1, Height = 6, IsIndeterminate = true, Margin = new Thickness(20, 10, 20, 0) };
        private readonly Button cancel;

        internal ProgressDialogController(StackPanel dialog, StackPanel buttons)
        {
            this.dialog = dialog;
            message = (TextBlock)dialog.Children[1];
            dialog.Children.Insert(2, progress);
            cancel = DialogManager.CreateButton("Cancel", () =>
            {
                cancel.IsEnabled = false;
                IsCanceled = true;
                Canceled?.Invoke(this, EventArgs.Empty);
            });
            buttons.Children.Add(cancel);
        }

        /// <summary>
        /// Takes the dialog off its window.
        /// </summary>
        internal Action Close { get; set; }

        /// <summary>
        /// Whether the user pressed Cancel.
        /// </summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Raised when the user presses Cancel.
        /// </summary>
        public event EventHandler Canceled;

        public void SetMessage(string message)
        {
            dialog.Dispatcher.Invoke(() => this.message.Text = message);
        }

        /// <summary>
        /// Shows the progress, from 0 to 1, in place of the running bar.
        /// </summary>
        public void SetProgress(double value)
        {
            dialog.Dispatcher.Invoke(() =>
            {
                progress.IsIndeterminate = false;
                progress.Value = value;
            });
        }

        public void SetCancelable(bool value)
        {
            dialog.Dispatcher.Invoke(() => cancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed);
        }

        public Task CloseAsync()
        {
            return dialog.Dispatcher.InvokeAsync(Close).Task;
        }
    }
}

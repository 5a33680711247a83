using DataStudio.Support;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Threading.Tasks;

namespace DataStudio.Common.Utilities
{
    /// <summary>
    /// Drives a shown progress dialog: a message with an optional second line of detail, the
    /// progress, the cancel button, and closing. While it is open the project explorer counts a
    /// progress dialog as open.
    /// </summary>
    public class CustomDialogController
    {
        private readonly ProgressDialogController controller;
        private string message;
        private string infoMessage = "";
        private event EventHandler Closed;

        public CustomDialogController(ProgressDialogController controller, string message)
        {
            this.controller = controller;
            this.message = message;
        }

        /// <summary>
        /// Raised when the user presses Cancel.
        /// </summary>
        public event EventHandler Canceled
        {
            add { controller.Canceled += value; }
            remove { controller.Canceled -= value; }
        }

        public void AddCanceledEvent(EventHandler handler)
        {
            controller.Canceled += handler;
        }

        public void RemoveCanceledEvent(EventHandler handler)
        {
            controller.Canceled -= handler;
        }

        /// <summary>
        /// The handler runs once the dialog has closed.
        /// </summary>
        public void AddClosedEvent(EventHandler handler)
        {
            Closed += handler;
        }

        public void SetMessage(string message)
        {
            this.message = message;
            ShowMessage();
        }

        /// <summary>
        /// Detail shown under the message; an empty text removes it.
        /// </summary>
        public void SetInfoMessage(string infoMessage)
        {
            this.infoMessage = infoMessage;
            ShowMessage();
        }

        /// <summary>
        /// Progress from 0 to 1.
        /// </summary>
        public void SetProgress(double value)
        {
            controller.SetProgress(value);
        }

        public void SetCancelable(bool isCancelable)
        {
            controller.SetCancelable(isCancelable);
        }

        public async Task CloseAsync()
        {
            await controller.CloseAsync();
            ObjectHelper.ThreadInvoke(() =>
            {
                ProjectExplorerSupport.Model.IsProgressDialogOpen = false;
                ProjectExplorerSupport.CheckChildWindowState();
            });
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private void ShowMessage()
        {
            controller.SetMessage(string.IsNullOrEmpty(infoMessage) ? message : message + "\n\n" + infoMessage);
        }
    }
}

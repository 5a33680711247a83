/*
 * Holds the bindable state of a simple dialog: title, message, whether to offer viewing the event
 * log, which button set to show, and the text of each button. Every setter stores its value and
 * raises a change notification through ObservableContent. The two read-only button flags are
 * computed from DialogButtonType, so the setter for that property also raises notifications for
 * them.
 */
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Common.Utilities;

namespace DataStudio.Models.Common
{
    /// <summary>
    /// Button texts start as OK, Yes and No, and the button type starts as Ok, so a new instance
    /// shows a single OK button until changed.
    /// </summary>
    public class DialogModel : ObservableContent
    {
        #region "Variables/Properties"

        private string title;

        /// <summary>
        /// Dialog Title
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        private string message;

        /// <summary>
        /// Dialog Message
        /// </summary>
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Starts false, so the option to view the event log is off unless a caller turns it on.
        /// </summary>
        private bool isViewEventLog = false;

        /// <summary>
        /// Is View Event Log
        /// </summary>
        public bool IsViewEventLog
        {
            get { return isViewEventLog; }
            set
            {
                isViewEventLog = value;
                OnPropertyChanged("IsViewEventLog");
            }
        }

        /// <summary>
        /// The default Ok means IsButtonOk is true and IsButtonYesNo false on a new instance.
        /// </summary>
        private DialogButtonType dialogButtonType = DialogButtonType.Ok;

        /// <summary>
        /// Dialog Button Type
        /// </summary>
        public DialogButtonType DialogButtonType
        {
            get { return dialogButtonType; }
            set
            {
                dialogButtonType = value;
                OnPropertyChanged("DialogButtonType");
                // IsButtonOk and IsButtonYesNo have no backing fields, so bindings to them are
                // refreshed only by these extra notifications; without them the shown buttons
                // would stay stale after the type changes.
                OnPropertyChanged("IsButtonOk");
                OnPropertyChanged("IsButtonYesNo");
            }
        }

        private string buttonTextOk = "OK";

        /// <summary>
        /// Set OK Button Text
        /// </summary>
        public string ButtonTextOk
        {
            get { return buttonTextOk; }
            set
            {
                buttonTextOk = value;
                OnPropertyChanged("ButtonTextOk");
            }
        }

        private string buttonTextYes = "Yes";

        /// <summary>
        /// Set Yes Button Text
        /// </summary>
        public string ButtonTextYes
        {
            get { return buttonTextYes; }
            set
            {
                buttonTextYes = value;
                OnPropertyChanged("ButtonTextYes");
            }
        }

        private string buttonTextNo = "No";

        /// <summary>
        /// Set No Button Text
        /// </summary>
        public string ButtonTextNo
        {
            get { return buttonTextNo; }
            set
            {
                buttonTextNo = value;
                OnPropertyChanged("ButtonTextNo");
            }
        }

        /// <summary>
        /// Is OK Button
        /// </summary>
        public bool IsButtonOk
        {
            get
            {
                return DialogButtonType == DialogButtonType.Ok;
            }
        }

        /// <summary>
        /// Is Yes No Button Type
        /// </summary>
        public bool IsButtonYesNo
        {
            get
            {
                // A button type other than Ok or YesNo makes both flags false.
                return DialogButtonType == DialogButtonType.YesNo;
            }
        }

        #endregion
    }
}

/*
 * Acts as the static front for logging. Each LogToast field wraps LogManagerModel.Log with a level
 * and a flag that says whether a toast is shown; the plain and Toast variants differ only in that
 * flag. The ServerLog overloads all lead into one method, which truncates the message, appends
 * recent entries for error, critical and debug levels, and calls Add on a LogDao. The dialog
 * helpers log locally first and then show a modal DialogWindow through ObjectHelper.ThreadInvoke,
 * returning the user's choice.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.Models.Common;
using DataStudio.Properties;
using DataStudio.Views.Common;
using System;
using System.Linq;
using System.Windows;

namespace DataStudio.Support
{
    public static class LogManager
    {
        /// <summary>
        /// A single model shared by every logger and dialog helper in this class.
        /// </summary>
        public static readonly LogManagerModel Model = new LogManagerModel();

        public static readonly LogToast Info = new LogToast(message =>
        {
            Model.Log(LoggingType.Info, message, false);
        });

        public static readonly LogToast Warn = new LogToast(message =>
        {
            Model.Log(LoggingType.Warning, message, false);
        });

        public static readonly LogToast Error = new LogToast(message =>
        {
            Model.Log(LoggingType.Error, message, false);
        });

        public static readonly LogToast Success = new LogToast(message =>
        {
            Model.Log(LoggingType.Success, message, false);
        });

        public static readonly LogToast InfoToast = new LogToast(message =>
        {
            Model.Log(LoggingType.Info, message, true);
        });

        public static readonly LogToast ErrorToast = new LogToast(message =>
        {
            Model.Log(LoggingType.Error, message, true);
        });

        public static readonly LogToast WarnToast = new LogToast(message =>
        {
            Model.Log(LoggingType.Warning, message, true);
        });

        public static readonly LogToast SuccessToast = new LogToast(message =>
        {
            Model.Log(LoggingType.Success, message, true);
        });

        /// <summary>
        /// Has an event-handler signature so it can be subscribed; the source and arguments are
        /// ignored.
        /// </summary>
        public static void QueueProcessEvent(object source, EventArgs e)
        {
            Model.StartProcessingThread();
        }

        public static void ServerLog(string message)
        {
            ServerLog(LogLevel.DEBUG, message);
        }

        public static void ServerLog(string message, string stackTrace)
        {
            ServerLog(LogLevel.DEBUG, message, LogTag.None, stackTrace);
        }

        /// <summary>
        /// Uses level DEBUG with the ApplicationError tag, appends the exception message to the
        /// text, and sends the full exception text as the stack trace.
        /// </summary>
        public static void ServerLog(string message, Exception e)
        {
            ServerLog(LogLevel.DEBUG, message + ": " + e.Message, LogTag.ApplicationError, e.ToString());
        }

        public static void ServerLog(LogLevel logLevel, string message, LogTag tag = LogTag.None, string stackTrace = "")
        {
            // Without a WPF Application instance nothing is sent.
            if (Application.Current == null)
            {
                return;
            }

            // Only the message is limited to 500 characters; the stack trace has no limit, and a
            // null message would throw here.
            if (message.Length > 500)
            {
                message = message.Substring(0, 500);
            }

            // Every overload without an explicit level uses DEBUG, so all of them get recent
            // events appended, even when the stack trace is empty. For example, a trace "T"
            // becomes "T", two newlines, a space, the header, and up to ten entries joined by
            // commas.
            if (logLevel == LogLevel.ERROR || logLevel == LogLevel.CRITICAL || logLevel == LogLevel.DEBUG)
            {
                if (!string.IsNullOrEmpty(stackTrace))
                {
                    stackTrace = stackTrace + Environment.NewLine + Environment.NewLine + " ";
                }

                var recentEvents = LogManager.Model.GetRecentLogEntries(10, LogManager.Model.AllLogEntries).Select(s => s.ToString()); //10 is a little overkill but in case something else logs
                stackTrace = stackTrace + "----Recent Application Events---- " + string.Join(", ", recentEvents);
            }

            // An empty or absent user name is recorded as "None".
            string userName = Settings.Default.UserSettings?.UserName;
            if (string.IsNullOrEmpty(userName))
            {
                userName = "None";
            }

            LogDao newLogEntryDto = new LogDao()
            {
                LogLevel = logLevel,
                Message = message,
                StackTrace = stackTrace,
                UserName = userName,
                Tag = tag,
                ClientInformation = ConnectionSupport.ClientInformationSerialized
            };

            newLogEntryDto.Add();
        }

        public static void InfoDialog(string title, string message)
        {
            Info(message);
            Dialog(title, message, DialogButtonType.Ok, false);
        }

        public static bool InfoDialogResponse(string title, string message)
        {
            Info(message);
            return Dialog(title, message, DialogButtonType.YesNo, false);
        }

        /// <summary>
        /// isViewEventLog is passed through to the dialog model unchanged.
        /// </summary>
        public static bool InfoDialogResponse(string title, string message, bool isViewEventLog)
        {
            Info(message);
            return Dialog(title, message, DialogButtonType.YesNo, isViewEventLog);
        }

        public static void ErrorDialog(string message)
        {
            Error(message);
            Dialog("Error", message, DialogButtonType.Ok, false);
        }

        public static void ErrorDialog(string title, string message)
        {
            Error(message);
            Dialog(title, message, DialogButtonType.Ok, false);
        }

        /// <summary>
        /// The suffix is added after logging, so it appears only in the dialog and not in the log
        /// entry.
        /// </summary>
        public static void ErrorDialogEventLog(string title, string message)
        {
            Error(message);
            message += ". See event log for details.";
            Dialog(title, message, DialogButtonType.Ok, true);
        }

        public static bool ErrorDialogResponse(string title, string message)
        {
            Error(message);
            return Dialog(title, message, DialogButtonType.YesNo, false);
        }

        /// <summary>
        /// The result starts as true and is overwritten inside the invoked action.
        /// GetValueOrDefault turns a null ShowDialog result into false, and the owner is set to the
        /// current main window.
        /// </summary>
        private static bool Dialog(string title, string message, DialogButtonType dialogButtonType, bool isViewEventLog)
        {
            DialogModel dialogModel = new DialogModel() { Title = title, Message = message, DialogButtonType = dialogButtonType, IsViewEventLog = isViewEventLog };

            bool result = true;

            ObjectHelper.ThreadInvoke(() =>
            {
                DialogWindow dialog = new DialogWindow(dialogModel) { Owner = MainWindowSupport.CurrentWindow };
                result = dialog.ShowDialog().GetValueOrDefault();
            });

            return result;
        }
    }
}

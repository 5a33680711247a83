/*
 * Collects log messages for the application and feeds them to an event log view in batches. Log
 * numbers each message, stores it in AllLogEntries, and adds it to a pending queue when it passes
 * the current filter; it can also raise a toast through the ToastNotifications library.
 * StartProcessingThread moves the queue into a working batch and starts a background thread, and
 * ProcessQueue appends that batch to DisplayedLogEntries, trimming the oldest entries and
 * scrolling the open window to the newest. Turning the error-only filter on or off rebuilds the
 * displayed list from the full history, and SaveLog writes that history to a text file.
 */
using DataStudio.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using Microsoft.Win32;
using DataStudio.Views.Common;
using DataStudio.Support;
using DataStudio.Properties;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using DataStudio.Common.Utilities.Enumerations;

namespace DataStudio.Models.Common
{
    /// <summary>
    /// One log record. Index is the running number assigned by Log, and Time is the short time text
    /// taken when the entry was created.
    /// </summary>
    public class LogEntryDto
    {
        public int Index { get; set; }
        public string Time { get; set; }
        public LoggingType Type { get; set; }
        public string LoggerMessage { get; set; }

        /// <summary>
        /// Foreground Color Mapped to Log Entry Type
        /// </summary>
        public System.Windows.Media.SolidColorBrush ForegroundColor
        {
            get
            {
                // Error shows red, Success green, Warning orange; any other type, Info included,
                // falls to black.
                switch (Type)
                {
                    case LoggingType.Error:
                        return System.Windows.Media.Brushes.Red;
                    case LoggingType.Success:
                        return System.Windows.Media.Brushes.Green;
                    case LoggingType.Warning:
                        return System.Windows.Media.Brushes.Orange;
                    default:
                        return System.Windows.Media.Brushes.Black;
                }
            }
        }

        /// <summary>
        /// Log Message to String
        /// </summary>
        /// <returns>Log Message</returns>
        public override string ToString()
        {
            // Produces lines such as "[3] 10:15 AM: Error - Port closed"; SaveLog writes each
            // entry in this form.
            return string.Format("[{0}] {1}: {2} - {3}",Index,Time,Type,LoggerMessage);
        }
    }

    /// <summary>
    /// Log Model
    /// </summary>
    public class LogManagerModel : ObservableContent
    {
        #region "Variables/Properties"

        /// <summary>
        /// Caps the entries shown in the view and the number of entries loaded when the filter
        /// changes; AllLogEntries itself has no cap here.
        /// </summary>
        private readonly int MAX_LOG_ENTRIES = 5000;

        /// <summary>
        /// Complete history since the last Clear; it is the source for filter rebuilds and for
        /// SaveLog.
        /// </summary>
        public List<LogEntryDto> AllLogEntries { get; set; }= new List<LogEntryDto>();

        /// <summary>
        /// Entries logged but not yet handed to the view; StartProcessingThread empties it into the
        /// working batch.
        /// </summary>
        private List<LogEntryDto> QueuedLogEntries { get; set; } = new List<LogEntryDto>();

        /// <summary>
        /// The batch being shown by ProcessQueue; while it is not empty StartProcessingThread
        /// starts no new batch.
        /// </summary>
        private List<LogEntryDto> CurrentProcessingLogEntries { get; set; } = new List<LogEntryDto>();

        /// <summary>
        /// Created with a 500 ms interval and LogManager.QueueProcessEvent as its tick handler,
        /// bound to the dispatcher of the thread that constructs this model.
        /// </summary>
        private readonly DispatcherTimer QueueTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, LogManager.QueueProcessEvent, Dispatcher.CurrentDispatcher);

        public ObservableCollection<LogEntryDto> DisplayedLogEntries { get; private set; } = new ObservableCollection<LogEntryDto>();

        /// <summary>
        /// Processing Thread
        /// </summary>
        private Thread ProcessingThread { get; set; }

        /// <summary>
        /// Event Log Window
        /// </summary>
        public EventLogWindow EventLogWindow { get; set; } = null;

        /// <summary>
        /// Running Index
        /// </summary>
        private int Index { get; set; } = 0;

        private bool isAutoScrollEnabled = true;
        /// <summary>
        /// Auto Scroll
        /// </summary>
        public bool IsAutoScrollEnabled
        {
            get { return isAutoScrollEnabled; }
            set 
            {
                isAutoScrollEnabled = value;
                OnPropertyChanged("IsAutoScrollEnabled"); 
            }
        }

        /// <summary>
        /// Toast settings shared by every toast Log shows; clicking a toast closes it and opens the
        /// event log window through LogManager.Model.
        /// </summary>
        private ToastNotifications.Core.MessageOptions Options = new ToastNotifications.Core.MessageOptions()
        {
            ShowCloseButton = true,
            FreezeOnMouseEnter = false,
            NotificationClickAction = n =>
            {
                n.Close();
                LogManager.Model.OpenEventLogWindow();
            }
        };

        private bool isShowErrorLogs;

        /// <summary>
        /// Is Show Error Logs
        /// </summary>
        public bool IsShowErrorLogs
        {
            get { return isShowErrorLogs; }
            set 
            {
                isShowErrorLogs = value;

                // Clear Displayed and Queued Logs
                if (isShowErrorLogs)
                {
                    // The queue is cleared because the list rebuilt below already includes
                    // everything pending, so appending the queue afterwards would show those
                    // entries twice.
                    QueuedLogEntries.Clear();
                    DisplayedLogEntries.Clear();

                    // The setter rebuilds the display even when the value has not changed. Only
                    // the last MAX_LOG_ENTRIES entries of the chosen set are loaded; for example,
                    // with 7000 errors the view gets errors 2001 to 7000.
                    var errLogs = AllLogEntries.Where(l => l.Type == LoggingType.Error).ToList();
                    var recentErrLogs = GetRecentLogEntries(MAX_LOG_ENTRIES, errLogs);
                    foreach (var log in recentErrLogs)
                        DisplayedLogEntries.Add(log);
                }
                else
                {
                    QueuedLogEntries.Clear();
                    DisplayedLogEntries.Clear();

                    var recentLogs = GetRecentLogEntries(MAX_LOG_ENTRIES, AllLogEntries);
                    foreach (var log in recentLogs)
                        DisplayedLogEntries.Add(log);

                }

                // Scroll Last Displayed Logs
                if (EventLogWindow != null)
                {
                    // Scrolls to the newest entry only when a window is open and the rebuilt list
                    // is not empty.
                    var lastLog = DisplayedLogEntries.LastOrDefault();
                    if (lastLog != null)
                    {
                        EventLogWindow.EventLogControl.ListViewLog.ScrollIntoView(lastLog);
                    }
                }

                OnPropertyChanged("IsShowErrorLogs"); 
            }
        }

        #endregion

        /// <summary>
        /// Log Message
        /// </summary>
        public void Log(DataStudio.Common.Utilities.Enumerations.LoggingType type, string message,bool showToast = false)
        {
            // Incremented before use, so the first entry after construction or Clear is numbered
            // 1.
            Index++;

            var rec = new LogEntryDto
            {
                Time = DateTime.Now.ToShortTimeString(),
                Index = Index,
                Type = type,
                LoggerMessage = message
            };

            // Every entry reaches the full history whatever the filter, so turning the filter off
            // later can still show it.
            AllLogEntries.Add(rec);

            // With the error-only filter on, only Error entries are queued for the view; the rest
            // wait in AllLogEntries until the filter is turned off.
            if (!IsShowErrorLogs)
            {
                QueuedLogEntries.Add(rec);
            }
            else
            {
                if (IsShowErrorLogs && rec.Type == LoggingType.Error)
                {
                    QueuedLogEntries.Add(rec);
                }
            }

            // Shortening to 80 characters plus "..." only changes the local message used for the
            // toast; the stored entry already holds the full text. A 100-character message becomes
            // an 83-character toast.
            if (!showToast)
                return;

            //Shorten message if too long. Not sure what the character limit is, but this is one line in the message window
            if (message.Length > 80)
                message = message.Substring(0, 80) + "...";

            // No toast is shown while the notifier is null, and a type outside the four cases
            // below shows none either.
            if (MainWindowSupport.Notifier != null)
            {
                switch (type)
                {
                    case LoggingType.Info:
                        MainWindowSupport.Notifier.ShowInformation(message, Options);
                        break;
                    case LoggingType.Warning:
                        MainWindowSupport.Notifier.ShowWarning(message, Options);
                        break;
                    case LoggingType.Error:
                        MainWindowSupport.Notifier.ShowError(message, Options);
                        break;
                    case LoggingType.Success:
                        MainWindowSupport.Notifier.ShowSuccess(message, Options);
                        break;
                }
            }
        }

        /// <summary>
        /// Start Queue Processing Thread
        /// </summary>
        public void StartProcessingThread()
        {                        
            try
            {
                // A new batch starts only when something is queued, the previous batch has been
                // cleared by ProcessQueue, and no earlier processing thread is still alive, so at
                // most one batch is in flight at a time.
                if (QueuedLogEntries.Count > 0 && CurrentProcessingLogEntries.Count == 0)
                {
                    if (ProcessingThread == null || !ProcessingThread.IsAlive)
                    {                        
                        // Copies the queue into a new list before clearing it, so entries logged
                        // from now on go into the emptied queue and do not change the batch being
                        // processed.
                        CurrentProcessingLogEntries = QueuedLogEntries.ToList();
                        QueuedLogEntries.Clear();

                        // A background thread does not keep the process alive when the application
                        // exits.
                        ProcessingThread = new Thread(() => { ProcessQueue(); }) { IsBackground = true };
                        ProcessingThread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.ServerLog("StartProcessingThread", ex);
            }
        }

        /// <summary>
        /// Process Queue
        /// </summary>
        public void ProcessQueue()
        {
            ObjectHelper.ThreadInvoke(() =>
             {
                 try
                 {
                     // The body runs through ObjectHelper.ThreadInvoke. The oldest displayed entry
                     // is removed before each add once the count is above MAX_LOG_ENTRIES, so the
                     // view keeps roughly the most recent entries.
                     foreach (var entry in CurrentProcessingLogEntries)
                     {
                         if (DisplayedLogEntries.Count > MAX_LOG_ENTRIES)
                             DisplayedLogEntries.RemoveAt(0);

                         DisplayedLogEntries.Add(entry);
                     }

                     // Scrolls to the last entry of this batch only when auto scroll is on and the
                     // window is open.
                     if (IsAutoScrollEnabled)
                     {
                         if (EventLogWindow != null)
                         {
                             var lastLog = CurrentProcessingLogEntries.LastOrDefault();
                             if (lastLog != null)
                             {
                                 EventLogWindow.EventLogControl.ListViewLog.ScrollIntoView(lastLog);
                             }
                         }
                     }

                     // Emptying the batch is what lets StartProcessingThread hand over the next
                     // one.
                     CurrentProcessingLogEntries.Clear();
                 }
                 catch (Exception ex)
                 {
                     LogManager.ServerLog("ProcessQueue", ex);
                 }
             });
        }

        /// <summary>
        /// Save Log
        /// </summary>
        public void SaveLog()
        {
            var saveFileDialog = new SaveFileDialog()
            {
                AddExtension = true,
                DefaultExt = Resources.ExtensionTxt,
                Filter = Resources.FilterTxtFile
            };

            // ShowDialog returns a nullable bool, so a cancelled or closed dialog writes nothing.
            if (saveFileDialog.ShowDialog() == true)
            {
                if (IsShowErrorLogs)
                {
                    // The file is written from AllLogEntries, not from the capped view, so it
                    // holds every matching entry since the last Clear, one ToString line each.
                    File.WriteAllLines(saveFileDialog.FileName, AllLogEntries.Where(s => s.Type == LoggingType.Error).Select(s=> s.ToString()));
                }
                else
                {
                    File.WriteAllLines(saveFileDialog.FileName, AllLogEntries.Select(s => s.ToString()));
                }
                FileOperations.OpenInExplorer(saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Clear Log
        /// </summary>
        public void Clear()
        {
            // Resetting Index makes numbering restart at 1; the full history, queue and view are
            // all emptied.
            Index = 0;
            QueuedLogEntries.Clear();
            DisplayedLogEntries.Clear();
            AllLogEntries.Clear();
        }

        /// <summary>
        /// Open Event Log
        /// </summary>
        public void OpenEventLogWindow()
        {
            // Any open window is closed first, so only one event log window exists at a time.
            CloseEventLogWindow();

            ObjectHelper.ThreadInvoke(() =>
             {
                 EventLogWindow = new EventLogWindow();
                 // The window is owned by the current main window and is scrolled to the newest
                 // displayed entry before it is shown.
                 EventLogWindow.Owner = MainWindowSupport.CurrentWindow;

                 var lastLog = DisplayedLogEntries.LastOrDefault();
                 if (lastLog != null)
                 {
                     EventLogWindow.EventLogControl.ListViewLog.ScrollIntoView(lastLog);
                 }

                 EventLogWindow.Show();
             });
        }

        /// <summary>
        /// Close Event Log
        /// </summary>
        public void CloseEventLogWindow()
        {
            // The null check makes a repeated call a no-op; clearing the reference stops other
            // methods from scrolling a closed window.
            if (EventLogWindow != null)
            {
                EventLogWindow.Close();
                EventLogWindow = null;
            }
        }

        /// <summary>
        /// Return Recent Log Entries
        /// </summary>
        /// <param name="totalLogsToGet">Amount to Take</param>
        /// <param name="listToProcess">List to Take From</param>
        /// <returns>List of Log Entries</returns>
        public List<LogEntryDto> GetRecentLogEntries(int totalLogsToGet, List<LogEntryDto> listToProcess)
        {
            // Skips all but the last totalLogsToGet items and returns a new list. With 300 items
            // and 5000 requested, Math.Max turns the skip of -4700 into 0, so all 300 are
            // returned.
            var recentLogs = listToProcess.Skip(Math.Max(0, listToProcess.Count() - totalLogsToGet)).ToList();

            return recentLogs;
        }
    }
}

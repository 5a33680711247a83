/*
 * Shows the labels produced during a live capture so the user can review them, change their
 * session and save them. The constructor tags every CaptureLabelValue with the given session and
 * loads the shared CaptureSaveLiveEventsSupport.Model. The handlers then work through the window's
 * DataContext. Whichever button closes the window, the Closing handler clears that model and
 * resets capture state in CaptureDataSupport.Model. The incoming list reference is kept so that a
 * confirmed switch to an auto-session can assign it back as the results.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.KnowledgePack;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;
using DataStudio.Views.LabelExplorer;
using MahApps.Metro.SimpleChildWindow;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DataStudio.Views.Capture
{
    using Session = DataStudio.BusinessAccess.Session;
    /// <summary>
    /// Interaction logic for CaptureSaveLiveEventsWindow.xaml
    /// </summary>
    public partial class CaptureSaveLiveEventsWindow : ChildWindowBase
    {
        /// <summary>
        /// Holds the list passed to the constructor. It is assigned back to
        /// CaptureLabelValueResults when the user confirms a switch to an auto-session after
        /// deleting labels.
        /// </summary>
        private List<CaptureLabelValue> originalCaptureLabelValues = new List<CaptureLabelValue>();

        public CaptureSaveLiveEventsWindow(Session session, List<CaptureLabelValue> captureLabelValues, KnowledgePack knowledgePack, ModelRunnerInterface knowledgePackRunner)
        {
            // Each value is tagged with the session up front so that it matches SelectedSession
            // from the start. The same tagging is repeated whenever the session changes.
            foreach (var capRes in captureLabelValues)
            {
                capRes.Session = session;
            }
            originalCaptureLabelValues = captureLabelValues;
            // SelectedSession and ChangeSession start equal. Window_ClosingFinished therefore sees
            // no change unless ChangeSession is altered while the session picker is open.
            CaptureSaveLiveEventsSupport.Model.SelectedSession = session;
            CaptureSaveLiveEventsSupport.Model.ChangeSession = session;
            CaptureSaveLiveEventsSupport.Model.SelectedKnowledgePack = knowledgePack;
            CaptureSaveLiveEventsSupport.Model.KnowledgePackRunner = knowledgePackRunner;
            CaptureSaveLiveEventsSupport.Model.CaptureLabelValueResults = captureLabelValues;
            CaptureSaveLiveEventsSupport.Model.IsCaptureMode = true;
            InitializeComponent();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only closes the window. The actual clearing happens in the Closing handler,
            // which also runs for Close and for a successful Done.
            var message = "Are you sure you want discard the labels?";
            var result = MessageBox.Show(message, "Discard Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Information);
            if (result == MessageBoxResult.Yes)
            {
                Close();
            }
        }

        private async void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            ButtonDone.IsEnabled = false;

            try
            {
                // A false result keeps the window open with its labels so the user can retry. The
                // finally block re-enables Done either way.
                var saveComplete = await CaptureSaveLiveEventsSupport.SaveResults();
                if(saveComplete == false)
                {
                    return;
                }
                Close();
            }
            finally
            {
                ButtonDone.IsEnabled = true;
            }
        }

        private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Runs on every close, so Cancel, Close and a successful Done all reset the shared
            // models. The saving flag is turned off, the current capture is dropped, the file name
            // is updated and the captured events are cleared.
            CaptureSaveLiveEventsSupport.Model.Clear();
            CaptureDataSupport.Model.IsSaving = false;
            CaptureDataSupport.Model.CurrentCapture = null;
            CaptureDataSupport.Model.UpdateFileName();
            CaptureDataSupport.Model.ClearEvents();
        }

        private async void ChildWindowBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Forwards every key press to the view model. The shortcuts act on
            // SelectedCaptureLabelValueResults, which the selection handler keeps current.
            var vm = DataContext as CaptureLabelValueResultModel;
            await vm.KeyEvent(e);
        }

        /// <summary>
        /// The rows selected in the list are the ones the keyboard shortcuts act on.
        /// </summary>
        private void ListViewResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as CaptureLabelValueResultModel).SelectedCaptureLabelValueResults = (sender as ListView).SelectedItems.Cast<CaptureLabelValue>().ToList();
        }

        private void Button_ViewDetails_Click(object sender, RoutedEventArgs e)
        {
            LogManager.Model.OpenEventLogWindow();
        }

        private async void ButtonChangeSession_Click(object sender, RoutedEventArgs e)
        {
            var capVM = DataContext as CaptureLabelValueResultModel;
            // The picker starts from the current SelectedSession. Window_ClosingFinished is
            // attached before the picker is shown, so the comparison runs after it closes.
            var sessionWindow = new SelectSessionWindow(capVM.SelectedSession, DataStudio.Common.Utilities.Enumerations.WindowOrigin.SaveCaptureResults, true, null);
            sessionWindow.ClosingFinished += Window_ClosingFinished;
            await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, sessionWindow, ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void Window_ClosingFinished(object sender, RoutedEventArgs e)
        {
            var capVM = DataContext as CaptureLabelValueResultModel;
            var changeSession = capVM.ChangeSession;
            // Sessions are compared by LocalId. A null session gives a null id, so null against
            // null counts as no change, while null against a set session counts as a change.
            var changeId = changeSession?.LocalId;
            var selectId = capVM.SelectedSession?.LocalId;
            if (changeId != selectId)
            {
                // Confirmation is needed only when labels were deleted, a knowledge pack is set
                // and the target is an auto-session. Declining leaves the session unchanged.
                // Accepting assigns the constructor's list back and clears HasDeletedItems.
                if (capVM.HasDeletedItems && capVM.SelectedKnowledgePack != null && changeSession?.IsAuto == true)
                {
                    var message = "Changing to an auto-session will restore any labels you have deleted.\n\nAre you sure you want to change to this session?";
                    var result = MessageBox.Show(message, "Change Session", MessageBoxButton.YesNo, MessageBoxImage.Information);
                    if (result != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    else
                    {
                        capVM.CaptureLabelValueResults = originalCaptureLabelValues;
                        capVM.HasDeletedItems = false;
                    }
                }
                // Every result is re-tagged with the new session first. Only then are labels
                // reloaded by classification name and the business rules re-run.
                capVM.SelectedSession = changeSession;
                foreach(var capRes in capVM.CaptureLabelValueResults)
                {
                    capRes.Session = changeSession;
                }
                capVM.ReloadLabelsByClassificationName();
                capVM.RunBusinessRules(true);
            }
        }
    }
}

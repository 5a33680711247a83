/*
 * Copies segments from one session into another through one static model that keeps the source
 * between steps. Initialize records the segments, captures and source session and clears the
 * target; CopySegments and CopySession read that record later, so Initialize must run first.
 * CopySelectedSegments fills the record from the Label Explorer selection and opens the session
 * window. CopySegments copies into a chosen session, while CopySession first creates a session
 * with the source's settings. Both end in CopyCaptureLabelValues, which drops duplicates, checks
 * the segment limit, writes one batch off the UI thread, then refreshes totals and the open file.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.Models.LabelExplorer;
using DataStudio.Views.LabelExplorer;
using MahApps.Metro.SimpleChildWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DataStudio.Support
{
    /// <summary>
    /// Copies segments into another session: the selected segments of the open file, the segments
    /// of the selected files, or a whole session into a new one.
    /// </summary>
    public static class CopySegmentsSupport
    {
        /// <summary>
        /// Static and shared by every call, so only one copy can be prepared at a time. A second
        /// Initialize replaces the first one's segments, captures and sessions.
        /// </summary>
        public static readonly CopySegmentsModel Model = new CopySegmentsModel();

        /// <summary>
        /// An empty list of segments copies every segment the captures have in the session.
        /// </summary>
        public static void Initialize(List<CaptureLabelValue> captureLabelValues, List<Capture> captures, Session session)
        {
            Model.CaptureLabelValuesToCopy = captureLabelValues;
            Model.Captures = captures;
            Model.SessionToCopyFrom = session;
            // The target is cleared so that a session picked for an earlier copy does not linger
            // until CopySegments or CopySession sets the new one.
            Model.SessionToCopyTo = null;
        }

        /// <summary>
        /// Copies the segments selected in the Label Explorer; the target session is picked in the
        /// session window.
        /// </summary>
        public static async Task CopySelectedSegments()
        {
            var sessionModel = LabelExplorerSupport.Model.SelectedSessionModel;
            var selectedCaptureLabelValues = sessionModel.SelectedCaptureLabelValues?.ToList() ?? new List<CaptureLabelValue>();
            if (selectedCaptureLabelValues.Count == 0)
            {
                LogManager.InfoToast("No segments selected");
                return;
            }

            if (!await LabelExplorerSupport.CanMakeChanges("copy segments"))
            {
                return;
            }

            // The list is not empty here, so CopySegments copies exactly these segments. Only the
            // capture open in the Label Explorer is recorded.
            Initialize(selectedCaptureLabelValues, new List<Capture> { LabelExplorerSupport.Model.CurrentFileInfo }, sessionModel.CurrentSession);
            await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new SelectSessionWindow(null, WindowOrigin.CopySegments, true, sessionModel.CurrentSession));
        }

        public static async Task CopySegments(Session sessionToCopyTo)
        {
            Model.SessionToCopyTo = sessionToCopyTo;
            var captureLabelValues = Model.CaptureLabelValuesToCopy;
            // An empty list means the whole session. After Initialize(new
            // List<CaptureLabelValue>(), files, s), every non-metadata segment that the files have
            // in s is gathered and copied.
            if (captureLabelValues.Count == 0)
            {
                captureLabelValues = GetSessionSegments(Model.Captures, Model.SessionToCopyFrom);
            }

            await CopyCaptureLabelValues(captureLabelValues, sessionToCopyTo);
        }

        /// <summary>
        /// Creates a session with the settings of the session to copy from and copies all of its
        /// segments into it. Returns false when the session could not be created.
        /// </summary>
        public static async Task<bool> CopySession(string sessionName)
        {
            var sessionToCopyFrom = Model.SessionToCopyFrom;
            // Name checks run in this order: empty, invalid characters, duplicate. Each failure
            // shows a toast and returns false before anything is stored.
            if (string.IsNullOrEmpty(sessionName))
            {
                LogManager.ErrorToast("Session name cannot be empty");
                return false;
            }

            if (ProjectExplorerSupport.InvalidSessionRegex.IsMatch(sessionName))
            {
                LogManager.ErrorToast("Invalid characters in session name");
                return false;
            }

            // The comparison ignores case, so "Walking" is rejected when "walking" already exists.
            if (SessionSupport.Model.ProjectSessions.Any(s => s.Name.Equals(sessionName, StringComparison.OrdinalIgnoreCase)))
            {
                LogManager.ErrorToast($"A session named '{sessionName}' already exists");
                return false;
            }

            // The new session takes Custom, Preprocess, Parameters and IsLocked from the source;
            // only its name differs.
            var session = new Session
            {
                Name = sessionName,
                Custom = sessionToCopyFrom.Custom,
                Preprocess = sessionToCopyFrom.Preprocess,
                Parameters = sessionToCopyFrom.Parameters,
                IsLocked = sessionToCopyFrom.IsLocked
            };
            var results = session.Add();
            if (!results.Success)
            {
                results.PrintErrorToast("Could not create session");
                return false;
            }

            SessionSupport.Model.ProjectSessions.Add(session);
            SessionSelectSupport.Model.SessionListChanged();
            Model.SessionToCopyTo = session;

            // Unlike CopySegments, the segments come from every file in the Project Explorer, not
            // from Model.Captures.
            var captureLabelValues = GetSessionSegments(ProjectExplorerSupport.Model.CaptureFileInfos.ToList(), sessionToCopyFrom);
            await CopyCaptureLabelValues(captureLabelValues, session);
            return true;
        }

        private static List<CaptureLabelValue> GetSessionSegments(List<Capture> captures, Session session)
        {
            // Metadata labels are left out, so only values of segment labels take part. The result
            // also omits segments of other values and those marked for deletion.
            var labelValues = MainWindowSupport.Model.ProjectPropertiesModel.LabelValues.Where(l => !l.Label.IsMetadata).ToList();
            return DatabaseSupport.GetCaptureLabelValues(captures, session, labelValues);
        }

        /// <summary>
        /// Adds a copy of each segment to the session, leaving out segments the session already
        /// holds at the same place with the same value, within the project's segment limit.
        /// </summary>
        private static async Task CopyCaptureLabelValues(List<CaptureLabelValue> captureLabelValues, Session session)
        {
            // Builds keys for the segments the target session already holds, from stored rows not
            // marked for deletion: capture id, value id, start and end. Tuple equality compares
            // all four items. A candidate with capture 7, value 3 and range 100–200 is skipped
            // when that key exists, while the same range with value 4 is copied.
            var existingSegments = DatabaseSupport.GetCaptureLabelValueEntities(captureLabelValues.Select(c => c.Capture).Distinct())
                .Where(e => e.Session == session.LocalId && e.LocalStatus != LocalStatus.ToBeDeleted)
                .Select(e => Tuple.Create(e.Capture, e.LabelValue, e.CaptureSampleSequenceStart, e.CaptureSampleSequenceEnd))
                .ToList();
            // Each copy is a new segment of the target session with the source's capture, label,
            // value and range; it has no stored row yet.
            var copies = captureLabelValues
                .Where(c => !existingSegments.Contains(Tuple.Create(c.Capture.LocalId, c.LabelValue.LocalId, c.CaptureSampleSequenceStart, c.CaptureSampleSequenceEnd)))
                .Select(c => new CaptureLabelValue(c.Capture, session, c.Label, c.LabelValue)
                {
                    CaptureSampleSequenceStart = c.CaptureSampleSequenceStart,
                    CaptureSampleSequenceEnd = c.CaptureSampleSequenceEnd
                })
                .ToList();
            if (copies.Count == 0)
            {
                LogManager.InfoToast("No segments to copy");
                return;
            }

            // The limit check gets only the number of new copies. When it fails, nothing is
            // written and this method shows no message of its own.
            if (!MainWindowSupport.Model.ConnectModel.CheckMaxSegments(copies.Count))
            {
                return;
            }

            // The dialog is closed in finally, so it disappears even when the batch throws; the
            // exception still propagates to the caller.
            var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Copying segments...");
            DataAccessResults results = null;
            try
            {
                // The batch runs on a worker thread so the window stays responsive. results is set
                // inside the lambda and read after the await.
                await Task.Run(() => results = ProjectExplorerSupport.Model.CurrentProject.AddCaptureLabelValuesBatch(copies, session, true));
            }
            finally
            {
                await controller.CloseAsync();
            }

            if (!results.Success)
            {
                results.PrintErrorToast("Could not copy segments");
                return;
            }

            var captures = copies.Select(c => c.Capture).Distinct().ToList();
            if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                MainWindowSupport.Model.ConnectModel.RefreshLastModified(captures);
            }
            SessionSupport.RefreshSessionSegmentTotals(new List<Session> { session });
            ProjectExplorerSupport.RefreshProjectExplorerSegmentTotals();

            // The open file shows the copies once its values are read again.
            var currentFile = LabelExplorerSupport.Model.CurrentFileInfo;
            // The open file is reloaded only when it received copies. If the reload fails, the
            // capture is closed.
            if (currentFile != null && captures.Any(c => c.LocalId == currentFile.LocalId) && !LabelExplorerSupport.LoadCaptureValues(currentFile))
            {
                MainWindowSupport.CloseCapture();
            }

            // N0 formats the count with the current culture's group separators and no decimals; in
            // English, 1234 becomes "1,234".
            LogManager.SuccessToast($"{copies.Count:N0} segment(s) copied to '{session.Name}'");
        }
    }
}

/*
 * Saves label values produced during a live capture through the shared static
 * CaptureLabelValueResultModel. SaveResults runs its steps in a fixed order (business rules,
 * missing project labels, session assignment, the segment limit, then the save), and the first
 * failing step returns false. RemoveSessionModelObjects drops the selection when that session is
 * being removed.
 */
using DataStudio.BusinessAccess;
using DataStudio.Models.LabelExplorer;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DataStudio.Support
{
    #region Public Static Classes

    public static class CaptureSaveLiveEventsSupport
    {
        public static readonly CaptureLabelValueResultModel Model = new CaptureLabelValueResultModel();

        #region Public Methods

        /// <summary>
        /// Save label values from live capture
        /// </summary>
        public static async Task<bool> SaveResults()
        {
            // The finally block resets the cursor on every exit path, including early returns and
            // exceptions.
            try
            {
                var valid = Model.RunBusinessRules(true);

                if (!valid)
                {
                    return false;
                }

                //if some labels don't exist, create them and continue
                var missingProjectLabels = await Model.CheckMissingProjectLabels();

                // A true result from the check stops the save here with false.
                if (missingProjectLabels == true)
                {
                    return false;
                }

                //setup session
                foreach (var captureLabelValue in Model.CaptureLabelValueResults)
                {
                    // Every result gets the selected session before the limit check and the save,
                    // so all of them are stored under that one session.
                    captureLabelValue.Session = Model.SelectedSession;
                }

                bool maxSegmentsValid = Model.CheckMaxSegmentsValid(new List<Capture>());

                if (!maxSegmentsValid)
                {
                    return false;
                }

                // Only the capture currently held by CaptureDataSupport is passed to the save.
                var captures = new List<Capture> { CaptureDataSupport.Model.CurrentCapture };

                var savedLabels = await Model.AddCaptureLabelValueResults(captures);

                if (!savedLabels)
                {
                    // Only this failure shows a toast and writes a server log entry; the earlier
                    // checks return false without either.
                    LogManager.ErrorToast("Could not save labels. See event log for details");
                    LogManager.ServerLog("SaveLiveEventResults");
                    return false;
                }

                return true;
            }
            finally
            {
                //clear the wait cursor ... in case the final drawing took a while.
                MainWindowSupport.SetCursor(null);
            }
        }

        public static void RemoveSessionModelObjects(Session session)
        {
            // Sessions are matched by LocalId; on a match both the pending change and the
            // selection are cleared.
            if (session.LocalId == Model.SelectedSession?.LocalId)
            {
                Model.ChangeSession = null;
                Model.SelectedSession = null;
            }
        }
        #endregion
    }
    
    #endregion
}

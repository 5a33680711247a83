/*
 * Keeps the session, opening window and display options for the session selection window in one
 * shared static model. Initialize fills that model and then calls
 * SessionSupport.CheckIsLoadingSessionDetails. CloseWindow closes the stored window and, only when
 * asked, clears the selected session and resets the model of the feature that opened it.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.LabelExplorer;


namespace DataStudio.Support
{
    /// <summary>
    /// Utility class for managing the SessionSelectWindow.
    /// </summary>
    public static class SessionSelectSupport
    {
        /// <summary>
        /// Model containing all the information required to load ChildWindow.
        /// </summary>
        public static readonly SessionSelectModel Model = new SessionSelectModel();


        public static void Initialize(Session session, WindowOrigin windowOrigin, ChildWindowBase window, bool showTotalSegments, Session disabledSession = null)
        {
            Model.SelectedSession = session;

            Model.WindowOrigin = windowOrigin;
            Model.Window = window;

            Model.ShowTotalSegments = showTotalSegments;
            Model.DisabledSession = disabledSession;

            SessionSupport.CheckIsLoadingSessionDetails();
        }

        public static void CloseWindow(bool resetModels = false)
        {
            // Window is null until Initialize sets it, or if it was given null; the check then
            // skips Close.
            if (Model.Window != null)
            {
                Model.Window.Close();
            }

            // Without resetModels, SelectedSession and WindowOrigin stay in the model.
            if (!resetModels)
            {
                return;
            }

            Model.SelectedSession = null;

            // Only the ApplyLabelsFromSession origin has a model reset here; any other origin only
            // loses SelectedSession.
            switch (Model.WindowOrigin)
            {
                case WindowOrigin.ApplyLabelsFromSession:
                    ApplyLabelsFromSessionSupport.Model.Reset();
                    break;
            }
        }
    }
}

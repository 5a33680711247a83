/*
 * Holds a project's cloud name and local name side by side with an error text, so a view can offer
 * to overwrite either name with the other. Each tooltip quotes the opposite name.
 */
using DataStudio.Common.Utilities;
using DataStudio.BusinessAccess;

namespace DataStudio.Models.Project
{
    public class ProjectNameSyncModel : ObservableContent
    {
        public string CloudName { get; set; }
        public string ToolTipCloud => $"Update the cloud project name to '{LocalName}'";
        public string LocalName { get; set; }
        public string ToolTipLocal => $"Update your local project name to '{CloudName}'";

        private string textError = "";
        public ProjectSummary ProjectSummary { get; set; }
        public string TextError
        {
            get { return textError; }
            // Also raises a change for IsError, because that flag is derived from this text and
            // has no notification of its own.
            set
            {
                textError = value;
                OnPropertyChanged("TextError");
                OnPropertyChanged("IsError");
            }
        }
        public bool IsError => !string.IsNullOrEmpty(TextError);
    }
}

/*
 * Backs the project selection and management dialog. It lists all project summaries and the recent
 * ones, tracks a multi-selection alongside one highlighted summary, and switches its titles and
 * button text between opening and importing. The base directory and connection state are read from
 * the shared main window model. SelectedProjects is a plain list and the derived Has* properties
 * are not notified by collection changes. Callers must therefore call RefreshSelection after
 * changing the selection and RefreshProjectBindings after changing the project collections.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Support;

namespace DataStudio.Models.Project
{
    public class ProjectSelectModel : ObservableContent
    {   
        private string projectNameFilter;
        private ProjectSummary selectedProjectSummary;
        private bool isImportProject;
        public string Directory
        {
            get => MainWindowSupport.Model.BaseProjectDirectory;
            set { MainWindowSupport.Model.UpdateBaseProjectDirectory(value); OnPropertyChanged("Directory"); }
        }
        public void RefreshProjectBindings()
        {
            OnPropertyChanged("HasProjectSummaries");
            OnPropertyChanged("HasRecentProjects");
        }
        /// <summary>
        /// Count() is evaluated on each read, so the value is only re-read by bindings when
        /// RefreshProjectBindings raises its notification.
        /// </summary>
        public bool HasProjectSummaries => ProjectSummaryList.Count() > 0;
        public bool IsConnected => MainWindowSupport.Model.ConnectModel.Connected;
        public bool HasRecentProjects => RecentProjects.Count() > 0;
        public bool IsSingleProjectSelected => SelectedProjects.Count == 1;
        /// <summary>
        /// True only when exactly one project is selected and that project's server state is
        /// LocalOnly. With zero or several selected it is false, and the short-circuit stops
        /// First() from running on an empty list.
        /// </summary>
        public bool IsProjectLocalOnly => IsSingleProjectSelected && SelectedProjects.First().ServerState == ServerState.LocalOnly;
        /// <summary>
        /// Notifies the single-selection properties first. It then clears IsSelected on every
        /// summary in the full list and sets it on each entry of SelectedProjects, so the flags end
        /// up mirroring that list. An entry in SelectedProjects that is missing from
        /// ProjectSummaryList is still flagged.
        /// </summary>
        public void RefreshSelection()
        {
            OnPropertyChanged("IsSingleProjectSelected");
            OnPropertyChanged("IsProjectLocalOnly");
            foreach (ProjectSummary summary in ProjectSummaryList)
            {
                if (!summary.IsSelected) continue;
                summary.IsSelected = false;
            }
            // Select projects selected
            foreach(ProjectSummary summary in SelectedProjects)
            {
                summary.IsSelected = true;
            }
        }
        
        public ObservableCollection<ProjectSummary> RecentProjects { get; set; } = new ObservableCollection<ProjectSummary>();
        public ObservableCollection<ProjectSummary> ProjectSummaryList { get; set; } = new ObservableCollection<ProjectSummary>();
        public List<ProjectSummary> SelectedProjects { get; set; } = new List<ProjectSummary>();
        public string ProjectNameFilter
        {
            get => projectNameFilter;
            set { projectNameFilter = value; OnPropertyChanged("ProjectNameFilter"); }
        }

        /// <summary>
        /// Highlighting another summary clears any earlier error and notifies
        /// IsProjectSummarySelected, which depends on it.
        /// </summary>
        public ProjectSummary SelectedProjectSummary
        {
            get => selectedProjectSummary;
            set { 
                selectedProjectSummary = value;
                TextError = null;
                OnPropertyChanged("SelectedProjectSummary");
                OnPropertyChanged("IsProjectSummarySelected");
            }
        }
        public bool IsProjectSummarySelected => SelectedProjectSummary != null;
        /// <summary>
        /// Import mode shows "Select a Project" with a "Next" button; otherwise the dialog shows
        /// "Open Project" with an "Open" button.
        /// </summary>
        public bool IsImportProject
        {
            get => isImportProject;
            set { 
                isImportProject = value;
                OnPropertyChanged("IsImportProject");
                OnPropertyChanged("TitleSelectProjectFile");
                OnPropertyChanged("ButtonSelectProjectFile");
            }
        }
        public string TitleSelectProjectFile => IsImportProject ? "Select a Project" : "Open Project";
        public string ButtonSelectProjectFile => IsImportProject ? "Next" : "Open";
        private string textError;
        public string TextError
        {
            get => textError;
            set { textError = value; 
                OnPropertyChanged("TextError");
                OnPropertyChanged("IsError");
            }
        }
        public bool IsError => !string.IsNullOrEmpty(TextError);
        /// <summary>
        /// Raises no change notification, so TextCloseButton and TextTitleOpenProject reflect
        /// whatever value this holds when the bindings read them.
        /// </summary>
        public bool IsOpenProject { get; set; }
        public string TextCloseButton
        {
            get => IsOpenProject ? "Cancel" : "Close";
        }
        public string TextTitleOpenProject
        {
            get => IsOpenProject ? "Open Project" : "Project Management";
        }
    }
}

/*
 * Holds the projects chosen for deletion and a count line for them. The "N0" format adds thousands
 * separators, giving for example "1 project selected" or "1,234 projects selected".
 */
using System.Collections.ObjectModel;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;

namespace DataStudio.Models.Project
{
    public class ProjectDeleteModel : ObservableContent
    {
        public ObservableCollection<ProjectSummary> ProjectList { get; set; } = new ObservableCollection<ProjectSummary>();
        public string ProjectCountMessage => ProjectList.Count.ToString("N0") + (ProjectList.Count == 1 ? " project selected" : " projects selected");
    }
}

/*
 * Holds the state of the import dialog for an existing project: the summary being imported, the
 * name it will get, and the destination directory, which lives in the shared main window model.
 * From these it derives the new project folder, the new project file path, and whether files must
 * be copied. Copying is needed when the destination differs from the folder two levels above the
 * project's current file. Changing the name or the directory clears the error message.
 */
using System.IO;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using DataStudio.Properties;
using System;

namespace DataStudio.Models.Project
{
    public class ProjectImportModel : ObservableContent
    {
        private string projectName = "";
        public string ProjectName
        {
            get => projectName;
            set
            {
                projectName = value;
                TextError = null;
                OnPropertyChanged("ProjectName");
            }
        }
        public ProjectSummary ProjectSummary { get; set; }
        private string textError = "";
        public string TextError
        {
            get => textError;
            set
            {
                textError = value;
                OnPropertyChanged("TextError");
                OnPropertyChanged("IsError");
            }
        }
        public bool IsError => !String.IsNullOrEmpty(TextError);
        public string Directory
        {
            get => MainWindowSupport.Model.BaseProjectDirectory;
            set
            {
                MainWindowSupport.Model.UpdateBaseProjectDirectory(value);
                TextError = null;
                OnPropertyChanged("Directory");
                // IsCopyFiles is computed from Directory, so bindings to it are notified here as
                // well.
                OnPropertyChanged("IsCopyFiles");
            }
        }
        /// <summary>
        /// Turning edit mode on is always accepted, but leaving it is ignored while the trimmed
        /// name is empty. For example, a name of "   " trims to "", so setting false keeps the
        /// field editable.
        /// </summary>
        public bool IsEditName
        {
            get => isEditName;
            set
            {
                if (!value && String.IsNullOrEmpty(ProjectName.Trim()))
                    return;

                isEditName = value;
                OnPropertyChanged("IsEditName");
            }
        }
        private bool isEditName = false;
        /// <summary>
        /// Goes up two directory levels from the project file, so a file at C:\Base\Name\file gives
        /// C:\Base.
        /// </summary>
        public string OriginalLocation => Path.GetDirectoryName(Path.GetDirectoryName(ProjectSummary.LocalProjectPath));
        /// <summary>
        /// Built from the current base directory and name, so the path follows any change to either
        /// of them.
        /// </summary>
        public string NewProjectDirectory => Path.Combine(MainWindowSupport.Model.BaseProjectDirectory, ProjectName);
        public string NewProjectFilePath => Path.Combine(NewProjectDirectory, ProjectName + Resources.ExtensionProjectFile);
        /// <summary>
        /// The comparison ignores case, so "C:\Projects" and "c:\projects" count as the same place.
        /// It does not normalise the paths, so a trailing separator makes them differ.
        /// </summary>
        public bool IsCopyFiles => !OriginalLocation.Equals(Directory, StringComparison.OrdinalIgnoreCase);
    }
}

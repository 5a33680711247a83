/*
 * Holds the state of the new-project form: the typed project name, an error message and the base
 * directory. The directory is not stored here but read from and written to the shared main window
 * model. Editing the name or the directory clears any error, so a message from a failed attempt
 * disappears as soon as the input changes.
 */
using System;
using DataStudio.Common.Utilities;
using DataStudio.Support;

namespace DataStudio.Models.Project
{
    public class NewProjectModel : ObservableContent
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
        private string textError;
        public string TextError
        {
            get => textError;
            set { 
                textError = value; 
                OnPropertyChanged("TextError");
                OnPropertyChanged("IsError");
            }
        }
        /// <summary>
        /// True for any non-empty message, so setting TextError to either null or "" hides the
        /// error.
        /// </summary>
        public bool IsError => !String.IsNullOrEmpty(TextError);
        public string ProjectDirectoryPath
        {
            get => MainWindowSupport.Model.BaseProjectDirectory;
            set
            {
                MainWindowSupport.Model.UpdateBaseProjectDirectory(value);
                TextError = null;
                OnPropertyChanged("ProjectDirectoryPath");
            }
        }
    }
}

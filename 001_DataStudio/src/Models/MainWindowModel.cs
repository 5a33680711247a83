/*
 * Serves as the central state for the main window. The constructor creates the connection,
 * project-properties and media-data sub-models, and the model tracks the application mode and its
 * derived flags, builds the window title, and manages the base project directory. The directory is
 * kept both as a global Setting and in a per-team list inside UserSettings. The team-based
 * UpdateBaseProjectDirectory records TeamUuid, which the string overload needs before it will
 * store a per-team entry. A mode change refreshes the capture and label-explorer models before
 * notifying bindings.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.Connection;
using DataStudio.Models.LabelExplorer;
using DataStudio.Models.ProjectProperties;
using DataStudio.Properties;
using DataStudio.Support;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DataStudio.Models
{
    public class MainWindowModel : ObservableContent
    {
        private string labelWindowTitle = Resources.AppTitle;

        public List<ChildWindowBase> OpenChildWindows { get; set; } = new List<ChildWindowBase>();

        public ConnectedModel ConnectModel { get; private set; }

        public ProjectPropertiesModel ProjectPropertiesModel { get; private set; }

        public MediaDataModel MediaDataModel { get; private set; }

        public ApplicationWindow CurrentApplicationWindow { get; set; }

        private ApplicationMode currentMode;
        public ApplicationMode CurrentMode
        {
            get
            {
                return currentMode;
            }
            set
            {
                // Skips identical assignments so the dependent models are not refreshed and no
                // notifications are raised.
                if (currentMode == value)
                {
                    return;
                }

                currentMode = value;

                // Runs after the field is assigned, so anything these calls read from CurrentMode
                // sees the new mode.
                CaptureDataSupport.Model.RefreshMode();
                LabelExplorerSupport.Model.RefreshCaptureOpen();
                OnPropertyChanged("CurrentMode");
                OnPropertyChanged("IsCaptureMode");
                OnPropertyChanged("IsLiveCaptureMode");
                OnPropertyChanged("IsLabelMode");
                OnPropertyChanged("IsTestModelMode");
            }
        }
        /// <summary>
        /// True for live capture and test model, and false for label mode.
        /// </summary>
        public bool IsCaptureMode
        {
            get { return IsLiveCaptureMode || IsTestModelMode; }
        }
        public bool IsLiveCaptureMode
        {
            get { return CurrentMode == ApplicationMode.LiveCapture; }
        }
        public bool IsLabelMode
        {
            get { return CurrentMode == ApplicationMode.Label; }
        }
        public bool IsTestModelMode
        {
            get { return CurrentMode == ApplicationMode.TestModel; }
        }

        /// <summary>
        /// Any exception from the registry lookup yields false instead of propagating.
        /// </summary>
        public bool OperatingSystemWin10
        {
            get
            {
                try
                {
                    return IsWindows10();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool IsWindows10()
        {
            return IsCurrentOSContains("Windows 10");
        }

        /// <summary>
        /// Tests whether ProductName under HKLM contains the given text; a missing key or value
        /// makes this throw, so callers other than OperatingSystemWin10 must handle that.
        /// </summary>
        public bool IsCurrentOSContains(string name)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
            string productName = (string)key.GetValue("ProductName");

            return productName.Contains(name);
        }

        /// <summary>
        /// Without a project path the title is the application title. With one, the project name is
        /// prefixed by the mode. In label mode, an open capture "run1.csv" with unsaved changes
        /// gives "* run1.csv - name", while no open capture leaves just the project name.
        /// </summary>
        public void RefreshLabelWindowTitle()
        {
            string windowTitle = Resources.AppTitle;

            if (!string.IsNullOrEmpty(ProjectExplorerSupport.Model.CurrentProjectFilePath))
            {
                string projectName = Path.GetFileNameWithoutExtension(ProjectExplorerSupport.Model.CurrentProjectFilePath);
                windowTitle = projectName;

                if (CurrentMode == ApplicationMode.LiveCapture)
                {
                    windowTitle = "Live Capture" + " - " + projectName;
                }
                else if (CurrentMode == ApplicationMode.TestModel)
                {
                    windowTitle = "Test Model" + " - " + projectName;
                }
                else if (CurrentMode == ApplicationMode.Label)
                {
                    DataStudio.BusinessAccess.Capture fileInfo = LabelExplorerSupport.Model.CurrentFileInfo;
                    if (fileInfo != null)
                    {
                        string fileName = fileInfo.NameWithExtension;
                        if (LabelExplorerSupport.Model.CaptureNeedSaving)
                        {
                            fileName = "* " + fileName;
                        }

                        windowTitle = fileName + " - " + projectName;
                    }
                }
            }

            LabelWindowTitle = windowTitle;
        }


        public string LabelWindowTitle
        {
            get { return labelWindowTitle; }
            set
            {
                labelWindowTitle = value;
                OnPropertyChanged("LabelWindowTitle");
            }
        }

        /// <summary>
        /// Builds the path Personal folder, then company name, then "Projects".
        /// </summary>
        private string DefaultBaseProjectDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Resources.CompanyName, "Projects");
        }

        /// <summary>
        /// The setter saves Settings at once but does not touch the per-team list.
        /// </summary>
        public string BaseProjectDirectory
        {
            get
            {
                return Settings.Default.BaseProjectDirectory;
            }
            set
            {
                Settings.Default.BaseProjectDirectory = value;
                Settings.Default.Save();
                OnPropertyChanged("BaseProjectDirectory");
            }
        }

        /// <summary>
        /// Null until the team overload runs; while null, the string overload changes only the
        /// global directory.
        /// </summary>
        public Guid? TeamUuid { get; set; }

        //GOAL - users are able to control where to put their project directory but this is per team. When a user logs in,
        //look up the directory for the team, and load it - otherwise set to new project directory
        public void UpdateBaseProjectDirectory(DataAccess.Cloud.TeamSubscriptionDao teamSubscriptionDao)
        {
            // Returns without setting TeamUuid when no user settings are loaded. A team seen for
            // the first time gets an entry with the default path and switches to it, while a known
            // team loads its saved path; the list is stored and saved in both cases.
            if (Settings.Default.UserSettings == null)
            {
                return;
            }

            TeamUuid = teamSubscriptionDao.TeamUuid;
            //Load settings
            List<BaseProjectDirectoryDto> projectDirectoryDtos = Settings.Default.UserSettings.BaseProjectDirectoryDtos;

            if (projectDirectoryDtos == null)
            {
                projectDirectoryDtos = new List<BaseProjectDirectoryDto>();
            }

            // If several entries share a team id, only the first is used.
            BaseProjectDirectoryDto projectDirectoryDto = projectDirectoryDtos.FirstOrDefault(p => p.TeamUuid == TeamUuid);

            if (projectDirectoryDto != null)
            {
                BaseProjectDirectory = projectDirectoryDto.ProjectDirectoryPath;
            }
            else
            {
                BaseProjectDirectoryDto dto = new BaseProjectDirectoryDto()
                {
                    TeamUuid = teamSubscriptionDao.TeamUuid,
                    ProjectDirectoryPath = DefaultBaseProjectDirectory()
                };

                projectDirectoryDtos.Add(dto);
                BaseProjectDirectory = DefaultBaseProjectDirectory();
            }

            Settings.Default.UserSettings.BaseProjectDirectoryDtos = projectDirectoryDtos;
            Settings.Default.Save();
        }

        public void UpdateBaseProjectDirectory(string newDirectory)
        {
            // With no user settings nothing changes, not even the global directory.
            if(Settings.Default.UserSettings == null)
            {
                return;
            }

            BaseProjectDirectory = newDirectory;

            // From here on the per-team entry is updated or added only once a team is known; the
            // global directory was already set above.
            if (!TeamUuid.HasValue) return;

            //Save settings
            List<BaseProjectDirectoryDto> projectDirectoryDtos = Settings.Default.UserSettings.BaseProjectDirectoryDtos;

            if (projectDirectoryDtos == null)
            {
                projectDirectoryDtos = new List<BaseProjectDirectoryDto>();
            }

            BaseProjectDirectoryDto projectDirectoryDto = projectDirectoryDtos.FirstOrDefault(p => p.TeamUuid == TeamUuid);

            if (projectDirectoryDto != null)
            {
                // Changes the entry in place; the reassignment below is still needed for the case
                // where a new list was created.
                projectDirectoryDto.ProjectDirectoryPath = newDirectory;
            }
            else
            {
                BaseProjectDirectoryDto dto = new BaseProjectDirectoryDto()
                {
                    
                    TeamUuid = TeamUuid.Value,
                    ProjectDirectoryPath = newDirectory
                };

                projectDirectoryDtos.Add(dto);
            }


            Settings.Default.UserSettings.BaseProjectDirectoryDtos = projectDirectoryDtos;
            Settings.Default.Save();
        }

        /// <summary>
        /// Re-notifies bindings without changing the value, for when Settings were changed by other
        /// code.
        /// </summary>
        public void ProjectDirectoryChanged()
        {
            OnPropertyChanged("BaseProjectDirectory");
        }

        private bool isProjectExplorerPinned;
        public bool IsProjectExplorerPinned
        {
            get { return isProjectExplorerPinned; }
            set
            {
                isProjectExplorerPinned = value;
                OnPropertyChanged("IsProjectExplorerPinned");
            }
        }

        /// <summary>
        /// The sub-models are created once, and their setters are private, so the references stay
        /// fixed for this instance.
        /// </summary>
        public MainWindowModel()
        {
            ProjectPropertiesModel = new ProjectPropertiesModel();
            MediaDataModel = new MediaDataModel();
            ConnectModel = new ConnectedModel();
        }

        public string AppName { get { return Resources.AppTitle; } }
        public string CompanyName { get { return Resources.CompanyName; } }
        public string CompanyAppName { get { return CompanyName + " " + AppName; } }
        public string AboutAppName { get { return "About " + AppName; } }
    }
}

/*
 * Holds a trained model's metadata and the location of its files on disk, and keeps it in step
 * between the local database and the cloud project. ServerState is derived from two facts: whether
 * Status is ToBeAdded and whether LocalDirectoryPath is set. Setting LocalDirectoryPath probes the
 * directory for a DLL or Python model file to fill ModuleType and FilePath, and notifies the state
 * properties that depend on it. AddLocal writes only the local row. Update and Remove also reach
 * the matching cloud record for non-imported models when a cloud project is connected, and Remove
 * deletes the local directory after its database step succeeds.
 */
using System;
using System.IO;
using System.Linq;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Properties;
using DataStudio.Support;

namespace DataStudio.BusinessAccess
{
    public class KnowledgePack : ObservableContent
    {
        /// <summary>
        /// Id of the local database row, filled by the entity constructor or after a successful
        /// AddLocal.
        /// </summary>
        public int LocalId;

        #region Properties

        private Guid? uuid;
        public Guid? Uuid
        {
            get { return uuid; }
            set
            {
                uuid = value;
                OnPropertyChanged();
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A non-null SandboxUuid gates every *Display property; without it they all return null so
        /// the view shows blanks.
        /// </summary>
        public Guid? SandboxUuid { get; set; }
        private bool ShowKnowledgePackProperties
        {
            get { return SandboxUuid != null; }
        }
        public string SandboxName { get; set; }
        public string SandboxNameDisplay
        {
            get { return ShowKnowledgePackProperties ? SandboxName : null; }
        }
        public double Accuracy { get; set; }
        public double? AccuracyDisplay
        {
            // Divides Accuracy by 100 for display; for example, 87.5 becomes 0.875.
            get { return ShowKnowledgePackProperties ? Accuracy / 100 : (double?)null; }
        }
        public int FeaturesCount { get; set; }
        public int? FeaturesCountDisplay
        {
            get { return ShowKnowledgePackProperties ? FeaturesCount : (int?)null; }
        }
        public string ClassifierName { get; set; }
        public int ModelSize { get; set; }
        public int? ModelSizeDisplay
        {
            get { return ShowKnowledgePackProperties ? ModelSize : (int?)null; }
        }

        private DateTime? createdAt;
        public DateTime? CreatedAt
        {
            get { return createdAt; }
            set
            {
                createdAt = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(this.CreatedAtLocal));
            }
        }
        /// <summary>
        /// Converts the stored timestamp to local time; AddLocal stamps new rows with UTC.
        /// </summary>
        public DateTime? CreatedAtLocal => createdAt?.ToLocalTime();

        private DateTime? lastModified;
        public DateTime? LastModified
        {
            get { return lastModified; }
            set
            {
                lastModified = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A ToBeAdded status marks a model that has no cloud counterpart; Update and Remove skip
        /// the cloud for such models.
        /// </summary>
        public bool IsImported => this.Status == LocalStatus.ToBeAdded;
        /// <summary>
        /// The setter raises no notifications, so ServerState bindings refresh only when
        /// LocalDirectoryPath changes.
        /// </summary>
        public LocalStatus? Status { get; set; }
        /// <summary>
        /// Truth table over IsImported and LocalDirectoryPath. Not imported without a path is
        /// CloudOnly, and not imported with a path is LocalAndCloud. Imported with a path is
        /// LocalOnly, and imported without a path is Missing. Pending update or delete statuses are
        /// not reflected here.
        /// </summary>
        public ServerState ServerState
        {
            get
            {
                if (!IsImported && string.IsNullOrEmpty(LocalDirectoryPath))
                {
                    return ServerState.CloudOnly;
                }

                if (!IsImported && !string.IsNullOrEmpty(LocalDirectoryPath))
                {
                    return ServerState.LocalAndCloud;
                }                

                if (IsImported && !string.IsNullOrEmpty(LocalDirectoryPath))
                {
                    return ServerState.LocalOnly;
                }
               
                return ServerState.Missing;
            }
        }

        /// <summary>
        /// Combines a resource title with the shared tooltip phrase; for example, LocalOnly ends in
        /// "is saved to your computer".
        /// </summary>
        public string ServerStateText => $"{Properties.Resources.TitleModel} {ServerStateToolTip.GetServerToolTip(ServerState)}";

        /// <summary>
        /// IsCloud is true for the states that exist in the cloud, CloudOnly and
        /// LocalAndCloud.
        /// </summary>
        public bool IsCloud => ServerState == ServerState.CloudOnly || ServerState == ServerState.LocalAndCloud;

        // The local directory exist, so the model is local
        public bool IsLocal => ServerState != ServerState.CloudOnly;

        private string localDirectoryPath;
        /// <summary>
        /// Setting the path recomputes ModuleType and FilePath. An empty string is not null, so it
        /// takes the probing branch, even though ServerState treats it as having no path.
        /// </summary>
        public string LocalDirectoryPath
        {
            get { return localDirectoryPath; }
            set
            {
                localDirectoryPath = value;
                
                if(localDirectoryPath == null)
                {
                    // ServerState is read after the field is cleared, so this effectively tests
                    // !IsImported. A non-imported model gets Dll and an imported one gets None.
                    if(ServerState == ServerState.CloudOnly)
                    {
                        ModuleType = ModuleType.Dll;
                    }
                    else
                    {
                        ModuleType = ModuleType.None;
                    }
                    FilePath = null;
                } 
                else
                {
                    string knowledgePackDllPath = Path.Combine(LocalDirectoryPath, Resources.FileNameKnowledgePackDll);
                    string pythonModelPath = Path.Combine(LocalDirectoryPath, Resources.FileNamePythonModel);
                    // The DLL takes precedence: if both files exist, the Python model is ignored.
                    if (File.Exists(knowledgePackDllPath))
                    {
                        ModuleType = ModuleType.Dll;
                        FilePath = knowledgePackDllPath;
                    }
                    else if (File.Exists(pythonModelPath))
                    {
                        ModuleType = ModuleType.Python;
                        FilePath = pythonModelPath;
                    }
                    else
                    {
                        ModuleType = ModuleType.None;
                        FilePath = null;
                    }
                }
                
                // Notifies every property derived from the path; the ModuleType and FilePath
                // setters have already raised their own notifications above.
                OnPropertyChanged();
                OnPropertyChanged(nameof(ServerState));
                OnPropertyChanged(nameof(ServerStateText));
                OnPropertyChanged(nameof(IsLocal));
                OnPropertyChanged(nameof(IsCloud));
            }
        }
        private ModuleType moduleType;
        public ModuleType ModuleType
        {
            get { return moduleType; }
            set { 
                moduleType = value; 
                OnPropertyChanged();
                OnPropertyChanged(nameof(ModuleTypeString));
                OnPropertyChanged(nameof(IsPython));
            }
        }
        /// <summary>
        /// Display label for ModuleType; None yields null.
        /// </summary>
        public string ModuleTypeString
        {
            get
            {
                switch(ModuleType)
                {
                    case ModuleType.Dll:
                        return "DLL";
                    case ModuleType.Python:
                        return "Python";
                    default:
                        return null;
                }
            }
        }
        public bool IsPython { get => ModuleType == ModuleType.Python; }

        private string filePath;
        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Path.Combine throws on a null LocalDirectoryPath, so read this only for models that have
        /// a local directory.
        /// </summary>
        public string ModelJsonPath
        {
            get { return Path.Combine(LocalDirectoryPath, Resources.FileNameKnowledgePackModelJson); }
        }
        #endregion

        #region Constructor

        public KnowledgePack()
        {
        }

        /// <summary>
        /// Copies stored metadata from a database row. LocalDirectoryPath is not set here, so
        /// ModuleType and FilePath stay unset until a caller assigns the path.
        /// </summary>
        public KnowledgePack(KnowledgePackEntity knowledgePackEntity)
        {
            this.LocalId = knowledgePackEntity.Id;
            this.Uuid = knowledgePackEntity.Uuid;
            this.Name = knowledgePackEntity.Name;
            
            this.SandboxUuid = knowledgePackEntity.SandboxUuid;
            this.SandboxName = knowledgePackEntity.SandboxName;
            this.Accuracy = knowledgePackEntity.Accuracy;
            this.FeaturesCount = knowledgePackEntity.FeaturesCount;
            this.ClassifierName = knowledgePackEntity.ClassifierName;
            this.ModelSize = knowledgePackEntity.ModelSize;

            this.Status = knowledgePackEntity.LocalStatus;
            this.CreatedAt = knowledgePackEntity.CreatedAt;
            this.LastModified = knowledgePackEntity.LastModified;
        }

        #endregion

        #region Database Methods

        /// <summary>
        /// Inserts a new row for the current project, stamped with the current UTC time and
        /// initialised as ToBeAdded before Map copies this object's fields. The cloud is never
        /// contacted. On success, LocalId takes the new row id.
        /// </summary>
        public DataAccessResults AddLocal()
        {
            int projectLocalId = ProjectExplorerSupport.Model.CurrentProject.LocalId;
            var knowledgePackEntity = new KnowledgePackEntity(projectLocalId)
            {
                CreatedAt = DateTime.UtcNow,
                LastModified = DateTime.UtcNow,
                LocalStatus = LocalStatus.ToBeAdded
            };

            knowledgePackEntity.Map(this);
            var result = knowledgePackEntity.Add();

            if (result.Success)
            {
                this.LocalId = knowledgePackEntity.Id;
            }

            return result;
        }

        /// <summary>
        /// For non-imported models with a connected cloud project, the cached cloud record is found
        /// by Uuid and updated first. The local row is saved with the cloud properties only after
        /// that succeeds. Offline, non-imported rows are marked ToBeUpdated, while imported ones
        /// are not re-marked.
        /// </summary>
        public DataAccessResults Update()
        {
            var knowledgePackEntity = DatabaseSupport.GetKnowledgePackEntity(this);
            knowledgePackEntity.Map(this);

            if (!this.IsImported && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                var knowledgePackCloud = MainWindowSupport.Model.ConnectModel.KnowledgePacks.FirstOrDefault(c => c.Uuid.Equals(this.Uuid));

                knowledgePackCloud.Map(this);
                var result = knowledgePackCloud.Update();

                if (result.Success)
                {
                    knowledgePackEntity.SetCloudProperties(knowledgePackCloud);
                    return knowledgePackEntity.Update();
                }

                return result;
            }

            if (!this.IsImported)
            {
                knowledgePackEntity.LocalStatus = LocalStatus.ToBeUpdated;
            }

            return knowledgePackEntity.Update();
        }

        /// <summary>
        /// Takes one of three paths. Connected, non-imported models are removed from the cloud, the
        /// cached list and the local table. Imported models are removed from the local table only.
        /// Otherwise the row is kept and marked ToBeDeleted. In each path the local directory is
        /// deleted only after the database step succeeds.
        /// </summary>
        public DataAccessResults Remove()
        {
            var knowledgePackEntity = DatabaseSupport.GetKnowledgePackEntity(this);

            if (!this.IsImported && MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                var knowledgePackCloud = MainWindowSupport.Model.ConnectModel.KnowledgePacks.FirstOrDefault(c => c.Uuid.Equals(this.Uuid));

                var result = knowledgePackCloud.Remove();
                if (result.Success)
                {
                    MainWindowSupport.Model.ConnectModel.KnowledgePacks.Remove(knowledgePackCloud);

                    result = knowledgePackEntity.Remove();
                    if (result.Success)
                    {
                        var success = FileOperations.DeleteDirectory(LocalDirectoryPath);

                        if (!success)
                        {
                            // The database change has already been made here, so this error only
                            // reports that files were left on disk.
                            result.ErrorResponse("Could not delete from disk");
                        }
                    }

                    return result;
                }

                // A failed cloud removal returns before touching the local row or the disk.
                return result;
            }

            if (this.IsImported)
            {
                var result = knowledgePackEntity.Remove();

                if (result.Success)
                {
                    var success = FileOperations.DeleteDirectory(LocalDirectoryPath);

                    if (!success)
                    {
                        result.ErrorResponse("Could not delete from disk");
                    }
                }

                return result;
            }

            {
                // Offline removal of a cloud model: the row stays, marked ToBeDeleted, while its
                // files are removed now.
                knowledgePackEntity.LocalStatus = LocalStatus.ToBeDeleted;
                var result = knowledgePackEntity.Update();

                if (result.Success)
                {
                    var success = FileOperations.DeleteDirectory(LocalDirectoryPath);

                    if (!success)
                    {
                        result.ErrorResponse("Could not delete from disk");
                    }
                }

                return result;
            }            
        }
        #endregion
    }
}

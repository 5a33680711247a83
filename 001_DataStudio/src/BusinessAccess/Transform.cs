/*
 * Holds one project transform as a bindable model whose setters raise change notifications for
 * themselves and for the computed properties that depend on them (Status, StatusToolTip,
 * CreatedAtLocal, ModuleTypeString, IsPython). An instance is built empty or from a stored
 * TransformEntity. Add, Update and Remove map its values onto an entity, persist that entity, and
 * copy database-set values back only when the call succeeds. The LocalDirectoryPath setter works
 * out FilePath from the current ModuleType, so ModuleType has to be assigned first. Remove also
 * deletes the transform's directory from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Properties;
using DataStudio.Support;
// ReSharper disable ClassCanBeSealed.Global

namespace DataStudio.BusinessAccess
{
    public class Transform : ObservableContent
    {
        /// <summary>
        /// Database row id: zero (the int default) until the object is built from an entity or a
        /// successful Add sets it.
        /// </summary>
        public int LocalId;

        private Guid? uuid;
        public Guid? Uuid
        {
            get
            {
                return uuid;
            }
            set
            {
                uuid = value;
                OnPropertyChanged("Uuid");
            }
        }

        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        
        private DateTime? createdAt;
        public DateTime? CreatedAt
        {
            get
            {
                return createdAt;
            }
            set
            {
                createdAt = value;
                OnPropertyChanged("CreatedAt");
                // CreatedAtLocal is computed from createdAt, so its binding must be refreshed here
                // as well.
                OnPropertyChanged("CreatedAtLocal");
            }
        }

        /// <summary>
        /// Stored times are UTC (Add uses DateTime.UtcNow); this converts them for display, and
        /// null stays null.
        /// </summary>
        public DateTime? CreatedAtLocal => createdAt?.ToLocalTime();

        private DateTime? lastModified;
        public DateTime? LastModified
        {
            get
            {
                return lastModified;
            }
            set
            {
                lastModified = value;
                OnPropertyChanged("LastModified");
            }
        }

        public bool IsImported => Source == TransformSource.Imported;

        public bool IsBuiltIn => Source == TransformSource.BuiltIn;

        private TransformSource? source;
        public TransformSource? Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
                OnPropertyChanged("Source");
                // Status and StatusToolTip both read Source, so they are re-announced whenever it
                // changes.
                OnPropertyChanged("Status");
                OnPropertyChanged("StatusToolTip");
            }
        }

        /// <summary>
        /// The checks run in order, so a null or empty directory path reports Missing even for a
        /// built-in or imported transform. When a path exists and Source is neither BuiltIn nor
        /// Imported, including null, the result is null.
        /// </summary>
        public ServerState? Status
        {
            get
            {
                if (String.IsNullOrEmpty(LocalDirectoryPath))
                {
                    return ServerState.Missing;
                }
                if (IsBuiltIn)
                {
                    return ServerState.LocalAndCloud;
                }
                if (IsImported)
                {
                    return ServerState.LocalOnly;
                }
                return null;
            }
        }

        /// <summary>
        /// Follows Status case by case and returns null whenever Status is null.
        /// </summary>
        public string StatusToolTip
        {
            get
            {
                if (Status is ServerState.Missing)
                {
                    return "Transform files could not be found in project directory";
                }
                if (Status is ServerState.LocalAndCloud)
                {
                    return "Transform is from NorleRio";
                }
                if (Status is ServerState.LocalOnly)
                {
                    return "Transform is a custom import";
                }
                return null;
            }

        }

        private string localDirectoryPath;
        public string LocalDirectoryPath
        {
            get
            {
                return localDirectoryPath;
            }
            set
            {
                localDirectoryPath = value;

                // A null path resets the module type to None and clears FilePath. An empty string
                // is not null, so it goes to the branches below.
                if (localDirectoryPath == null)
                {
                    ModuleType = ModuleType.None;
                    FilePath = null;
                }
                else if (ModuleType == ModuleType.Python)
                {
                    // For Python modules, FilePath is set only when the expected file exists in
                    // the directory; otherwise it keeps its earlier value. Because this reads
                    // ModuleType, assigning the path before the module type leaves FilePath unset.
                    var pythonFilePath = Path.Combine(LocalDirectoryPath, Resources.FileNameTransformPython);
                    if (File.Exists(pythonFilePath))
                    {
                        FilePath = pythonFilePath;
                    }
                }
                else
                {
                    // Module types other than Python have no single file path.
                    FilePath = null;
                }

                OnPropertyChanged("LocalDirectoryPath");
                // Status depends on whether the directory path is empty, so a new path can change
                // it.
                OnPropertyChanged("Status");
                OnPropertyChanged("StatusToolTip");
            }
        }

        private ModuleType moduleType;
        public ModuleType ModuleType
        {
            get
            {
                return moduleType;
            }
            set
            {
                moduleType = value;
                OnPropertyChanged("ModuleType");
                // ModuleTypeString and IsPython are both derived from moduleType.
                OnPropertyChanged("ModuleTypeString");
                OnPropertyChanged("IsPython");
            }
        }

        private string functionName;
        public string FunctionName
        {
            get
            {
                return functionName;
            }
            set
            {
                functionName = value;
                OnPropertyChanged("FunctionName");
            }
        }

        public string ModuleTypeString
        {
            get
            {
                return TransformSupport.GetModuleTypeText(moduleType);
            }
        }

        public bool IsPython => ModuleType == ModuleType.Python;

        private string filePath;
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        /// <summary>
        /// Needs LocalDirectoryPath to be set, since Path.Combine throws ArgumentNullException on a
        /// null argument.
        /// </summary>
        public string ParametersJsonFilePath => Path.Combine(LocalDirectoryPath, Resources.FileNameParametersJson);

        public Guid? FunctionUuid { get; set; }


        public Transform()
        {
        }

        /// <summary>
        /// Copies only the persisted fields. LocalDirectoryPath is not set here, so Status reports
        /// Missing until a caller assigns it.
        /// </summary>
        public Transform(TransformEntity transformEntity)
        {
            LocalId = transformEntity.Id;
            Uuid = transformEntity.Uuid;
            Name = transformEntity.Name;
            ModuleType = transformEntity.ModuleType;
            Source = transformEntity.Source;
            FunctionName = transformEntity.FunctionName;
            FunctionUuid = transformEntity.FunctionUuid;
            CreatedAt = transformEntity.CreatedAt;
            LastModified = transformEntity.LastModified;
        }

        public DataAccessResults Add()
        {
            // The new row belongs to the project currently open in the project explorer, so a
            // current project must exist.
            var projectLocalId = ProjectExplorerSupport.Model.CurrentProject.LocalId;
            var transformEntity = new TransformEntity(projectLocalId)
            {
                CreatedAt = DateTime.UtcNow,
                LastModified = DateTime.UtcNow
            };
            // Map copies this model's values onto the entity before it is written.
            transformEntity.Map(this);

            var results = transformEntity.Add();
            if (results.Success)
            {
                // Taking the id assigned by the database lets later Update and Remove calls find
                // this row.
                LocalId = transformEntity.Id;
                CreatedAt = transformEntity.CreatedAt;
                LastModified = transformEntity.LastModified;
            }

            return results;
        }

        public DataAccessResults Update()
        {
            // Looks up the stored entity for this transform and overwrites it with the current
            // values; only LastModified is read back.
            var transformEntity = DatabaseSupport.GetTransformEntity(this);
            transformEntity.Map(this);

            var results = transformEntity.Update();
            if (results.Success)
            {
                LastModified = transformEntity.LastModified;
            }
            
            return results;
        }

        public DataAccessResults Remove()
        {
            var transformEntity = DatabaseSupport.GetTransformEntity(this);

            // The row is removed first, and the directory is deleted only if that succeeds, so a
            // failed database removal leaves the files in place.
            var results = transformEntity.Remove();
            if (results.Success)
            {
                var transformDeleted = FileOperations.DeleteDirectory(LocalDirectoryPath);
                if (!transformDeleted)
                {
                    // If the disk delete fails, the results carry an error even though the
                    // database row is already gone.
                    results.ErrorResponse("Could not delete from disk");
                }
            }

            return results;
        }
    }
}

/*
 * Backs the transform import form. It is filled either from an existing transform record or from a
 * file path with a module type. RunValidationRules checks the name and UUID and sets
 * NewDirectoryPath. AddTransform then uses that path to build a transform, test-load it through a
 * Python or C# runner, save it, log the import and register it under the transform directory. Both
 * Initialize overloads call Reset first, so each import starts with a newly generated UUID.
 */
using System;
using System.IO;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.Transform;
using DataStudio.Support;
using Newtonsoft.Json;

namespace DataStudio.Models.Import
{
    public class ImportTransformModel : ObservableContent
    {
        private string transformName;

        /// <summary>
        /// Copies name, resource, module type, source and function identifiers from the record.
        /// Because Reset runs first, TransformUuid is a new random value rather than one taken from
        /// the record.
        /// </summary>
        public void Initialize(TransformDto transform)
        {
            Reset();
            TransformName = transform.Name;
            Resource = transform.Resource;
            ModuleType = transform.ModuleType;
            TransformSource = transform.Source;
            FunctionName = transform.FunctionName;
            FunctionUuid = transform.FunctionUuid;
        }

        /// <summary>
        /// Sets TransformSource and FunctionUuid explicitly because Reset leaves both untouched,
        /// and values from an earlier record-based import would otherwise survive.
        /// </summary>
        public void Initialize(string filePath, ModuleType moduleType)
        {
            Reset();
            LocalFilePath = filePath;
            ModuleType = moduleType;
            TransformSource = TransformSource.Imported;
            FunctionUuid = null;
        }

        public TransformSource TransformSource { get; set; }

        /// <summary>
        /// True only for transforms started from a file path, since that overload sets this source.
        /// </summary>
        public bool IsImported => TransformSource == TransformSource.Imported;

        public ModuleType ModuleType { get; set; }

        public string LocalFilePath { get; set; }

        public string FunctionName { get; set; }

        public Guid? FunctionUuid { get; set; }

        public EmbeddedResource Resource { get; set; }

        /// <summary>
        /// True when the record-based overload copied a non-null resource. Reset and the file-path
        /// overload both clear it.
        /// </summary>
        public bool IsResource => Resource != null;

        public string TransformName
        {
            get => transformName;
            set
            {
                transformName = value;
                OnPropertyChanged("TransformName");
            }
        }

        public string TransformUuid { get; set; }

        public string NewDirectoryPath { get; set; }

        /// <summary>
        /// Does not clear TransformSource, FunctionUuid or NewDirectoryPath, so callers that rely
        /// on them must set them after calling this.
        /// </summary>
        public void Reset()
        {
            TransformName = null;
            TransformUuid = Guid.NewGuid().ToString();
            LocalFilePath = null;
            Resource = null;
            ModuleType = ModuleType.None;
            FunctionName = null;
        }
        /// <summary>
        /// Checks run in order: name, UUID format, UUID already in the database, then target folder
        /// already on disk. The first failure returns false, and NewDirectoryPath is only assigned
        /// when every check passes.
        /// </summary>
        public bool RunValidationRules()
        {
            TransformName = TransformName?.Trim();

            var nameIsValid = TransformSupport.RunValidationName(null, TransformName);
            if (!nameIsValid)
            {
                return false;
            }

            TransformUuid = TransformUuid?.Trim();
            var uuidIsValidGuid = Guid.TryParse(TransformUuid, out var _);
            if (!uuidIsValidGuid)
            {
                LogManager.ErrorToast("UUID is not valid");
                return false;
            }

            var transformUuidParsed = Guid.Parse(TransformUuid);
            // Matches on Guid value, so differences in case or formatting of the typed UUID do not
            // hide a duplicate.
            var uuidExists = DatabaseSupport.GetTransformEntities().Any(k => k.Uuid == transformUuidParsed);
            if (uuidExists)
            {
                LogManager.ErrorToast($"A transform already exists with UUID '{TransformUuid}'");
                return false;
            }

            // The folder is named with the UUID's default lowercase hyphenated form under the
            // project's transform directory.
            var transformNewDirectory = Path.Combine(ProjectExplorerSupport.Model.TransformDirectory, transformUuidParsed.ToString());
            var directoryExists = Directory.Exists(transformNewDirectory);
            if (directoryExists)
            {
                LogManager.Error(transformNewDirectory);
                LogManager.ErrorToast("The transform directory already exists. See event log for full path");
                return false;
            }

            NewDirectoryPath = transformNewDirectory;
            return true;
        }

        public BusinessAccess.Transform AddTransform()
        {
            var transform = new BusinessAccess.Transform
            {
                Uuid = Guid.Parse(TransformUuid),
                Name = TransformName,
                ModuleType = ModuleType,
                LocalDirectoryPath = NewDirectoryPath,
                FunctionName = FunctionName,
                FunctionUuid = FunctionUuid,
                Source = TransformSource
            };

            var isValid = false;
            try
            {
                // Only Python and CSharp module types get a runner. Any other type leaves isValid
                // false, and the method returns null with no message.
                TransformRunnerInterface transformRunner = null;
                if (transform.ModuleType == ModuleType.Python)
                {
                    transformRunner = new TransformPythonRunner(transform);
                }
                else if (transform.ModuleType == ModuleType.CSharp)
                {
                    transformRunner = new TransformCSharpRunner(transform);
                }

                if (transformRunner != null)
                {
                    // The runner is created only to prove the transform loads, then disposed
                    // before anything is saved.
                    isValid = transformRunner.Initialize();
                    transformRunner.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogManager.ErrorDialog("Transform Initialization", "Tranform failed to load. " + ex.Message);
                LogManager.ServerLog("AddTransform", ex);
                return null;
            }

            if (!isValid)
            {
                return null;
            }

            // Persisted only after the load test succeeds. A failed save is shown as a toast and
            // nothing is logged or registered.
            var result = transform.Add();
            if (!result.Success)
            {
                result.PrintErrorToast("Could not save transform");
                return null;
            }

            var logData = new System.Collections.Generic.Dictionary<string, object>
            {
                { "project_uuid", ProjectExplorerSupport.Model.CurrentProject?.Uuid},
                { "transform_uuid", transform.Uuid},
                { "transform_name", transform.Name},
                { "is_imported", true},
                { "module_type", transform.ModuleType },
            };
            LogManager.ServerLog(LogLevel.INFO, "import_transform", LogTag.None, JsonConvert.SerializeObject(logData));

            // Runs last, after the save and the usage log, and receives the same transform object
            // that is returned.
            TransformSupport.AddTransform(ProjectExplorerSupport.Model.TransformDirectory, transform);

            return transform;
        }
    }
}

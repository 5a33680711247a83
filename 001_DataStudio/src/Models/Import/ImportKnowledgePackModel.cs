/*
 * Backs the knowledge-pack import form by holding its fields, raising a change notification when
 * most of them are set, checking them, and then registering the pack. Setting
 * ModelJsonFileLocation parses the chosen model.json file and fills ClassifierName from it.
 * RunValidationRules has to succeed before AddKnowledgePack is called. It normalises
 * KnowledgePackUuid and sets NewDirectoryPath, and AddKnowledgePack then parses that UUID and uses
 * that path. AddKnowledgePack test-loads the pack through a runner and saves it only if that load
 * succeeds. It then logs a usage record and reloads the knowledge packs from the models directory.
 */
using System;
using System.IO;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Models.KnowledgePack;
using DataStudio.Properties;
using DataStudio.Support;
using Newtonsoft.Json;

namespace DataStudio.Models.Import
{
    public class ImportKnowledgePackModel : ObservableContent
    {
        private string localFilePath;
        private string modelJsonFileLocation;
        private string knowledgePackName;
        private string classifierName;
        private string knowledgePackUuid;

        public ImportKnowledgePackModel(ModuleType moduleType)
        {
            ModuleType = moduleType;
        }

        /// <summary>
        /// Get or Set the ModuleType (such as Python, DLL, C#)
        /// </summary>
        public ModuleType ModuleType { get; set; }

        /// <summary>
        /// Path of the knowledge pack to import
        /// </summary>
        public string LocalFilePath
        {
            get => localFilePath;
            set
            {
                localFilePath = value;
                OnPropertyChanged("LocalFilePath");
            }
        }

        /// <summary>
        /// File path of the model.json file
        /// </summary>
        public string ModelJsonFileLocation
        {
            get => modelJsonFileLocation;
            set
            {
                modelJsonFileLocation = value;
                // File.Exists returns false for null or empty paths, so clearing the field (as
                // Reset does) ends in the else branch and stores "Select".
                if (File.Exists(modelJsonFileLocation))
                {
                    var model = KnowledgePackSupport.ParseModelJson(modelJsonFileLocation);
                    if (model == null)
                    {
                        LogManager.ErrorToast($"Could not load '{Resources.FileNameKnowledgePackModelJson}' file");
                        // A file that exists but fails to parse also falls back to "Select", so
                        // the stored value is never a path to an unusable model.json.
                        modelJsonFileLocation = "Select";
                    }
                    else
                    {
                        // One model description gives its own ModelType as the classifier, and two
                        // or more give "Hierarchical". For example, three descriptions produce
                        // "Hierarchical". Zero descriptions leave ClassifierName as it was.
                        var modelsCount = model.ModelDescriptions.Count;
                        if (modelsCount == 1)
                        {
                            var modelDescription = model.ModelDescriptions.First();
                            ClassifierName = modelDescription.ModelType;
                        }
                        else if (modelsCount > 1)
                        {
                            ClassifierName = "Hierarchical";
                        }
                    }
                }
                else
                {
                    modelJsonFileLocation = "Select";
                }
                // Raised in every branch after the stored value may have been replaced, so a bound
                // view shows "Select" rather than the path the user picked.
                OnPropertyChanged("ModelJsonFileLocation");
            }
        }

        /// <summary>
        /// Model name
        /// </summary>
        public string KnowledgePackName
        {
            get => knowledgePackName;
            set
            {
                knowledgePackName = value;
                OnPropertyChanged("KnowledgePackName");
            }
        }

        /// <summary>
        /// Classifier name
        /// </summary>
        public string ClassifierName
        {
            get => classifierName;
            set
            {
                classifierName = value;
                OnPropertyChanged("ClassifierName");
            }
        }

        public string KnowledgePackUuid
        {
            get => knowledgePackUuid;
            set
            {
                knowledgePackUuid = value;
                OnPropertyChanged(nameof(KnowledgePackUuid));
            }
        }

        public string NewDirectoryPath { get; set; }

        /// <summary>
        /// Resets the fields
        /// </summary>
        public void Reset()
        {
            KnowledgePackName = null;
            // Each reset proposes a new random UUID that the user may overwrite. The following
            // ModelJsonFileLocation = null goes through its setter and ends as "Select".
            KnowledgePackUuid = Guid.NewGuid().ToString();
            ClassifierName = null;
            ModelJsonFileLocation = null;
            LocalFilePath = null;
        }

        public bool RunValidationRules()
        {
            // The trimmed value is written back through the property, so the form shows the
            // cleaned UUID and surrounding spaces do not fail the parse.
            KnowledgePackUuid = KnowledgePackUuid?.Trim();
            var uuidIsValidGuid = Guid.TryParse(KnowledgePackUuid, out _);
            if (!uuidIsValidGuid)
            {
                LogManager.ErrorToast("UUID is not valid");
                return false;
            }

            // Cannot throw here because TryParse just accepted the same string.
            var knowledgePackUuidParsed = Guid.Parse(KnowledgePackUuid);
            // Compares Guid values rather than text, so the same UUID typed in upper case or with
            // braces still counts as a duplicate.
            var uuidExists = DatabaseSupport.GetKnowledgePackEntities().Any(k => k.Uuid == knowledgePackUuidParsed);
            if (uuidExists)
            {
                LogManager.ErrorToast($"A Knowledge Pack already exists with UUID '{KnowledgePackUuid}'");
                return false;
            }

            // The folder name uses Guid.ToString's default lowercase hyphenated form, whatever
            // format the user typed.
            var knowledgePackNewDirectory = Path.Combine(ProjectExplorerSupport.Model.ModelsDirectory, knowledgePackUuidParsed.ToString());
            var directoryExists = Directory.Exists(knowledgePackNewDirectory);
            if (directoryExists)
            {
                LogManager.Error(knowledgePackNewDirectory);
                LogManager.ErrorToast("The Knowledge Pack directory already exists. See event log for full path");
                return false;
            }
            // Assigned once the UUID and folder checks pass, before the name and classifier
            // checks. A later false result still leaves this path set.
            NewDirectoryPath = knowledgePackNewDirectory;

            // A false result ends validation with no message from this method.
            var nameIsValid = KnowledgePackSupport.RunValidationName(null, KnowledgePackName);
            if (!nameIsValid)
            {
                return false;
            }

            // Only DLL packs need a classifier name. Other module types pass with an empty one.
            if (ModuleType == ModuleType.Dll)
            {
                ClassifierName = ClassifierName?.Trim();
                if (string.IsNullOrEmpty(ClassifierName))
                {
                    LogManager.ErrorToast("Classifier cannot be empty");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Add the model to the Projects Settings
        /// </summary>
        public BusinessAccess.KnowledgePack AddKnowledgePack()
        {
            // ModuleType is not copied from the form: setting LocalDirectoryPath below works it out
            // from the files copied into that folder, so the runner choice below follows them.
            var knowledgePack = new BusinessAccess.KnowledgePack
            {
                Uuid = Guid.Parse(KnowledgePackUuid),
                Name = KnowledgePackName,
                ClassifierName = ClassifierName,
                LocalDirectoryPath = NewDirectoryPath,
                Status = LocalStatus.ToBeAdded
            };

            // Stays false when no runner matches the module type, so a type other than Dll or
            // Python makes the method return null without a message.
            var isValid = false;
            try
            {
                ModelRunnerInterface knowledgePackRunnerInterface = null;
                if (knowledgePack.ModuleType == ModuleType.Dll)
                {
                    knowledgePackRunnerInterface = new KnowledgePackRunner(knowledgePack);
                }
                else if (knowledgePack.ModuleType == ModuleType.Python)
                {
                    knowledgePackRunnerInterface = new KnowledgePackPythonRunner(knowledgePack);
                }

                if (knowledgePackRunnerInterface != null)
                {
                    // The runner exists only to prove the pack can be initialised. It is released
                    // straight away and is not kept on the returned pack.
                    isValid = knowledgePackRunnerInterface.Initialize();
                    knowledgePackRunnerInterface.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure while constructing or initialising the runner, such as a missing
                // file or export, is shown in a dialog and logged, and the pack is not saved.
                LogManager.ErrorDialog("Model failed to load. " + ex.Message);
                LogManager.ServerLog("AddKnowledgePack", ex);
                return null;
            }

            if (!isValid)
            {
                return null;
            }

            // Saving happens only after the load test, so a pack that cannot run is never added
            // locally.
            var result = knowledgePack.AddLocal();
            if (!result.Success)
            {
                result.PrintErrorToast("Could not save model");
                return null;
            }

            // project_uuid is null when no project is open. The same dictionary shape is
            // serialised to JSON as one server log entry.
            var logData = new System.Collections.Generic.Dictionary<string, object>
            {
                { "project_uuid", ProjectExplorerSupport.Model.CurrentProject?.Uuid},
                { "knowledge_pack_uuid", knowledgePack.Uuid},
                { "knowledge_pack_name", knowledgePack.Name},
                { "classifier", knowledgePack.ClassifierName},
                { "is_imported", true},
                { "module_type", knowledgePack.ModuleType },
                { "action", LogKnowledgePackAction.Import },
            };
            LogManager.ServerLog(LogLevel.INFO, "knowledge_pack_usage", LogTag.None, JsonConvert.SerializeObject(logData));

            // Reloads from disk so the newly saved pack appears alongside the existing ones.
            KnowledgePackSupport.LoadKnowledgePacks(ProjectExplorerSupport.Model.ModelsDirectory);

            return knowledgePack;
        }

        public string Title => Resources.TitleModel + " Import";
    }
}

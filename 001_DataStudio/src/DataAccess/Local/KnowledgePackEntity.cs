/*
 * Local database row for a knowledge pack: its cloud uuid, name, sandbox, accuracy, feature count,
 * classifier name, model size and sync status. SetCloudProperties copies a cloud record and
 * substitutes defaults for missing values, while Map copies a business-layer KnowledgePack.
 * ClearDependencies decides from the model files on disk whether the row survives. Add, Update and
 * Remove each save through their own DatabaseContext.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.Properties;
using DataStudio.Support;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;

namespace DataStudio.DataAccess.Local
{
    public class KnowledgePackEntity
    {

        [Column("id")]
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Column("uuid")]
        public Guid? Uuid { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("sandbox_uuid")]
        public Guid? SandboxUuid { get; set; }

        [Column("sandbox_name")]
        public string SandboxName { get; set; }

        [Column("accuracy")]
        public double Accuracy { get; set; }

        [Column("features_count")]
        public int FeaturesCount { get; set; }

        [Column("classifier_name")]
        public string ClassifierName { get; set; }

        [Column("model_size")]
        public int ModelSize { get; set; }

        [Column("local_status")]
        public LocalStatus? LocalStatus { get; set; }

        [Column("created_at")]
        public DateTime? CreatedAt { get; set; }

        [Column("last_modified")]
        public DateTime? LastModified { get; set; }

        [Column("project")]
        public int Project { get; set; }
        private KnowledgePackEntity() { }

        public KnowledgePackEntity(int projectId)
        {
            Project = projectId;
        }

        public void SetCloudProperties(KnowledgePackDao knowledgePackDao)
        {
            LocalStatus = null;
            Uuid = knowledgePackDao.Uuid;
            Name = knowledgePackDao.Name;
            SandboxUuid = knowledgePackDao.SandboxUuid;
            SandboxName = knowledgePackDao.SandboxName;
            // A missing accuracy is stored as 0 and reported with the pack uuid and the current
            // project uuid; the ?. access makes the project uuid null when there is no current
            // project.
            if (!knowledgePackDao.Accuracy.HasValue)
            {
                Accuracy = 0;
                Guid? projectUuid = ProjectExplorerSupport.Model.CurrentProject?.Uuid;
                LogManager.ServerLog("KP Accuracy Null", $"UUID: {knowledgePackDao.Uuid}, Project: {projectUuid}");
            }
            else
            {
                Accuracy = knowledgePackDao.Accuracy.Value;
            }
            FeaturesCount = knowledgePackDao.FeaturesCount;
            ClassifierName = knowledgePackDao.ClassifierName;
            // Without a cloud model size the field keeps its previous value, which is 0 for a
            // freshly built entity.
            if(knowledgePackDao.ModelSize.HasValue)
            {
                ModelSize = knowledgePackDao.ModelSize.Value;
            }
            CreatedAt = knowledgePackDao.CreatedAt;
            LastModified = knowledgePackDao.LastModified;
        }

        /// <summary>
        /// Copies all descriptive fields but leaves Project, LocalStatus and the timestamps
        /// unchanged.
        /// </summary>
        public void Map(KnowledgePack knowledgePack)
        {
            Uuid = knowledgePack.Uuid;
            Name = knowledgePack.Name;
            SandboxUuid = knowledgePack.SandboxUuid;
            SandboxName = knowledgePack.SandboxName;
            Accuracy = knowledgePack.Accuracy;
            FeaturesCount = knowledgePack.FeaturesCount;
            ClassifierName = knowledgePack.ClassifierName;
            ModelSize = knowledgePack.ModelSize;
        }

        /// <summary>
        /// Stages changes on the caller's context without saving. Unlike the other entities, a kept
        /// row retains its Uuid, which names its folder of model files.
        /// </summary>
        public void ClearDependencies(DatabaseContext databaseContext)
        {
            if(LocalStatus == Common.Utilities.Enumerations.LocalStatus.ToBeDeleted)
            {
                databaseContext.Remove(this);
            }
            else
            {
                // Paths are built as folder of the database file, then the models directory, then
                // the Uuid, then a file name taken from Resources.
                string filePath = Path.GetDirectoryName(DatabaseSupport.DatabaseFileLocation);
                string pyFile = Path.Combine(filePath, Resources.DirectoryModels, Uuid.ToString(), Resources.FileNamePythonModel);
                string dllFile = Path.Combine(filePath, Resources.DirectoryModels, Uuid.ToString(), Resources.FileNameKnowledgePackDll);
                string jsonFile = Path.Combine(filePath, Resources.DirectoryModels, Uuid.ToString(), Resources.FileNameKnowledgePackModelJson);
                bool existDll = File.Exists(dllFile) && File.Exists(jsonFile);
                bool existPy = File.Exists(pyFile) && File.Exists(jsonFile);
                // The row survives only if the JSON model file exists together with either the DLL
                // or the Python file. For example, DLL plus JSON keeps it, while a DLL without the
                // JSON makes both flags false and removes it.
                if (!existDll && !existPy)
                {
                    databaseContext.Remove(this);
                }
                else
                {
                    // Kept rows are marked ToBeAdded and given fresh UTC timestamps instead of
                    // having them cleared.
                    LocalStatus = Common.Utilities.Enumerations.LocalStatus.ToBeAdded;
                    CreatedAt = DateTime.UtcNow;
                    LastModified = DateTime.UtcNow;
                    databaseContext.Update(this);
                }
            }
        }

        /// <summary>
        /// Opens a short-lived context, adds this row and returns the SaveChanges result.
        /// </summary>
        public DataAccessResults Add()
        {
            using (DatabaseContext databaseContext = new DatabaseContext())
            {
                databaseContext.KnowledgePack.Add(this);
                return DatabaseSupport.SaveChanges(databaseContext);
            }
        }

        /// <summary>
        /// EF Core's Update marks every column modified when Id is set; with an Id of 0 on this
        /// generated key it treats the instance as a new row instead.
        /// </summary>
        public DataAccessResults Update()
        {
            using (DatabaseContext databaseContext = new DatabaseContext())
            {
                databaseContext.Update(this);
                return DatabaseSupport.SaveChanges(databaseContext);
            }
        }

        public DataAccessResults Remove()
        {
            using (DatabaseContext databaseContext = new DatabaseContext())
            {
                databaseContext.Remove(this);
                return DatabaseSupport.SaveChanges(databaseContext);
            }
        }
    }
}

/*
 * Reconciles knowledge packs between the cloud list held by the connect model and the local
 * database, and drives capture sync. SyncDownKnowledgePacks deletes local rows and their model
 * directories that the cloud no longer lists, adds rows for new cloud packs, and refreshes changed
 * ones. SyncUpKnowledgePacks pushes pending local deletions and renames to the cloud. SyncCaptures
 * loads the cloud capture list, then runs SyncDownCaptures before SyncUpCaptures.
 * CheckCaptureConstraints gives a clashing local capture a new name and can queue a file move.
 * Failed database saves and failed cloud calls raise SyncException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DataStudio.Common.Exceptions;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.Local;
using DataStudio.DataAccess.Cloud;
using DataStudio.Properties;
using System.IO;

namespace DataStudio.Support
{
    public static partial class DatabaseSupport
    {
        ////////////////////////////////////////////////////////////
        //
        // Sync Down
        //
        ////////////////////////////////////////////////////////////

        public static void SyncDownKnowledgePacks()
        {
            var knowledgePackDaos = MainWindowSupport.Model.ConnectModel.KnowledgePacks;
            var knowledgePackEntities = GetKnowledgePackEntities();

            var cloudUuids = knowledgePackDaos.Select(c => c.Uuid).ToList();
            // Entities without a Uuid are left out, so packs never uploaded are neither deleted
            // nor matched against the cloud below.
            var localUuids = knowledgePackEntities.Where(c => c.Uuid.HasValue).Select(c => c.Uuid).ToList();

            using (var databaseContext = new DatabaseContext())
            {
                /***********
                 * DELETED *
                 ***********/
                var uuidsDeleted = localUuids.Except(cloudUuids).ToList();

                // These are Uuids known locally but absent from the cloud. For local {A,B} and
                // cloud {B,C}, A is deleted here and C is added further down.
                foreach (var uuid in uuidsDeleted)
                {
                    var entity = knowledgePackEntities.First(c => c.Uuid == uuid);

                    // A pack still marked ToBeAdded is kept even though the cloud lacks it, so a
                    // pending local addition is not lost.
                    if (entity.LocalStatus != LocalStatus.ToBeAdded)
                    {
                        databaseContext.Remove(entity);
                        // Dropping the entity from the in-memory list keeps the update loop below
                        // from visiting a row already queued for removal.
                        knowledgePackEntities.Remove(entity);

                        LogManager.Info(Resources.LogTagSync + " Deleting Knowledge Pack: '" + entity.Name + "'");

                        // The pack's files live in a directory named after its Uuid under the
                        // models directory. A failed delete is only logged, and the database row
                        // is still removed.
                        var knowledgePackPath = Path.Combine(ProjectExplorerSupport.Model.ModelsDirectory, entity.Uuid.ToString());
                        var success = FileOperations.DeleteDirectory(knowledgePackPath);
                        if (!success)
                        {
                            LogManager.Error("Could not delete Knowledge Pack directory '" + knowledgePackPath + "'");
                        }
                    }
                }

                // Deletions are committed before any additions, so a failed save here throws
                // before any new rows are added.
                var dataAccessResults = SaveChanges(databaseContext);
                if (!dataAccessResults.Success)
                {
                    throw new SyncException(KNOWLEDGE_PACK_NAME, dataAccessResults);
                }


                /***********
                 *   ADDED *
                 ***********/
                var uuidsAdded = cloudUuids.Except(localUuids).ToList();

                foreach (var uuid in uuidsAdded)
                {
                    var dao = knowledgePackDaos.First(c => c.Uuid.Equals(uuid));

                    // Each new row belongs to the current project's local id and takes all its
                    // values from the cloud record.
                    var entity = new KnowledgePackEntity(ProjectExplorerSupport.Model.CurrentProject.LocalId);

                    entity.SetCloudProperties(dao);

                    databaseContext.Add(entity);

                    LogManager.Info(Resources.LogTagSync + " Downloading Knowledge Pack properties: '" + dao.Name + "'");
                }


                /***********
                 * UPDATED *
                 ***********/
                foreach (var localKnowledgePack in knowledgePackEntities)
                {
                    // The list holds only rows that existed before this sync, so rows just added
                    // are not checked again. Rows with no cloud match are skipped.
                    var knowledgePackDao = knowledgePackDaos.FirstOrDefault(c => c.Uuid.Equals(localKnowledgePack.Uuid));
                    if (knowledgePackDao == null)
                    {
                        continue;
                    }

                    // A row is refreshed when the cloud copy is newer or its sandbox name differs.
                    // For example, a cloud LastModified later than the local one triggers the
                    // overwrite.
                    if (knowledgePackDao.LastModified > localKnowledgePack.LastModified ||
                        knowledgePackDao.SandboxName != localKnowledgePack.SandboxName)
                    {
                        localKnowledgePack.SetCloudProperties(knowledgePackDao);

                        databaseContext.Update(localKnowledgePack);

                        LogManager.Info(Resources.LogTagSync + " Updating Knowledge Pack properties: '" + knowledgePackDao.Name + "'");
                    }
                    else
                    {
                        // A row still marked ToBeAdded also takes the cloud properties once the
                        // cloud has a matching pack, even when the cloud copy is not newer.
                        if (localKnowledgePack.LocalStatus == LocalStatus.ToBeAdded)
                        {
                            localKnowledgePack.SetCloudProperties(knowledgePackDao);

                            databaseContext.Update(localKnowledgePack);

                            LogManager.Info(Resources.LogTagSync + " Updating Knowledge Pack properties: '" + knowledgePackDao.Name + "'");
                        }
                    }
                }

                // The additions and updates are committed together in this second save.
                dataAccessResults = SaveChanges(databaseContext);
                if (!dataAccessResults.Success)
                {
                    throw new SyncException(KNOWLEDGE_PACK_NAME, dataAccessResults);
                }
            }
        }


        ////////////////////////////////////////////////////////////
        //
        // Sync Up
        //
        ////////////////////////////////////////////////////////////

        private static void SyncUpKnowledgePacks()
        {
            var knowledgePackDaos = MainWindowSupport.Model.ConnectModel.KnowledgePacks;
            var knowledgePackEntities = GetKnowledgePackEntities();

            using (var databaseContext = new DatabaseContext())
            {
                DataAccessResults dataAccessResults;

                foreach (var knowledgePackEntity in knowledgePackEntities)
                {
                    var knowledgePackDao = knowledgePackDaos.FirstOrDefault(c => c.Uuid.Equals(knowledgePackEntity.Uuid));

                    // The cloud delete runs first. Only when it succeeds is the pack dropped from
                    // the connect model's list and the local row queued for removal.
                    if (knowledgePackEntity.LocalStatus == LocalStatus.ToBeDeleted)
                    {
                        LogManager.Info(Resources.LogTagSync + " Deleting Knowledge Pack: '" + knowledgePackDao.Name + "'");
                        dataAccessResults = knowledgePackDao.Remove();
                        if (!dataAccessResults.Success)
                        {
                            throw new SyncException(KNOWLEDGE_PACK_NAME, dataAccessResults);
                        }

                        MainWindowSupport.Model.ConnectModel.KnowledgePacks.Remove(knowledgePackDao);
                        databaseContext.Remove(knowledgePackEntity);
                    }
                    else if (knowledgePackEntity.LocalStatus == LocalStatus.ToBeUpdated)
                    {
                        LogManager.Info(Resources.LogTagSync + " Renaming Knowledge Pack: '" + knowledgePackDao.Name + "' to '" + knowledgePackEntity.Name + "'");

                        var knowledgePack = new KnowledgePack(knowledgePackEntity);

                        // Map copies the local values onto the cloud object before Update sends
                        // it.
                        knowledgePackDao.Map(knowledgePack);
                        dataAccessResults = knowledgePackDao.Update();
                        if (!dataAccessResults.Success)
                        {
                            throw new SyncException(KNOWLEDGE_PACK_NAME, dataAccessResults);
                        }

                        // After a successful cloud update, the entity takes the cloud's properties
                        // back, so the local and cloud copies match.
                        knowledgePackEntity.SetCloudProperties(knowledgePackDao);
                        databaseContext.Update(knowledgePackEntity);
                    }
                }

                // Local changes are saved once, after every cloud call. If an exception is thrown
                // inside the loop, earlier cloud changes stay applied but this context is never
                // saved.
                dataAccessResults = SaveChanges(databaseContext);
                if (!dataAccessResults.Success)
                {
                    throw new SyncException(KNOWLEDGE_PACK_NAME, dataAccessResults);
                }
            }
        }






        ////////////////////////////////////////////////////////////
        //
        // Sync Captures
        //
        ////////////////////////////////////////////////////////////

        public static void SyncCaptures(CustomDialogController controller)
        {
            // Without a connected cloud project, no capture sync happens at all.
            if (!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
            {
                return;
            }

            LogManager.Info("Syncing files");

            controller.SetMessage(Resources.LogTagSync + " Loading files from server...");

            // The time taken by the capture-list request is measured here and logged.
            DateTime time = DateTime.Now;
            bool success = MainWindowSupport.Model.ConnectModel.LoadCaptureList();
            ProjectSelectSupport.LogElapsedTime(time, "get_captures", "GET Captures (Cloud API: /project/{uuid}/capture/)");
            if (!success)
            {
                // If the list fails to load, both sync directions are skipped.
                throw new SyncException(CAPTURE_NAME);
            }

            controller.SetMessage(Resources.LogTagSync + " Syncing files...");

            // Downward sync runs before upward sync, so the local state reflects the cloud before
            // local changes are pushed.
            SyncDownCaptures();
            SyncUpCaptures();
        }

        private static void CheckCaptureConstraints(CaptureDao captureDao, CaptureEntity conflictedCaptureEntitiy, string originalFilePath, List<CaptureEntity> captureEntities, List<CaptureDao> captureDaos, List<Tuple<string, string>> capturesToRename, DatabaseContext databaseContext)
        {
            LogManager.Info(Resources.LogTagSync + " File name conflict '" + captureDao.Name + "'");

            // Names from both the cloud and local captures are collected without extensions, so
            // the new name clashes with neither.
            var existingFileNames = new List<string>();
            existingFileNames.AddRange(captureDaos.Select(s => Path.GetFileNameWithoutExtension(s.Name)));
            existingFileNames.AddRange(captureEntities.Select(s => Path.GetFileNameWithoutExtension(s.Name)));

            // For a cloud capture named "run.csv", the proposed base is "run (Conflict)".
            // FindUniqueName then adjusts it in parentheses style against the distinct existing
            // names.
            var proposedNewFileName = Path.GetFileNameWithoutExtension(captureDao.Name) + " (Conflict)";
            var uniqueNewFileName = ObjectHelper.FindUniqueName(proposedNewFileName, existingFileNames.Distinct().ToList(), UniqueNameType.Parentheses, "", true);
            // The extension comes from the conflicted local entity, not from the cloud capture.
            var uniqueNewFileNameWithExtension = uniqueNewFileName + Path.GetExtension(conflictedCaptureEntitiy.Name);

            // A file move is queued only when the capture has a path on disk. The caller performs
            // the queued renames.
            if (originalFilePath != null)
            {
                var newFilePath = Path.Combine(ProjectExplorerSupport.Model.CaptureFileDirectory, uniqueNewFileNameWithExtension);
                capturesToRename.Add(new Tuple<string, string>(originalFilePath, newFilePath));
            }


            // Only the local entity is renamed and marked for update here. Saving the context is
            // left to the caller.
            conflictedCaptureEntitiy.Name = uniqueNewFileNameWithExtension;
            databaseContext.Update(conflictedCaptureEntitiy);
        }
    }
}

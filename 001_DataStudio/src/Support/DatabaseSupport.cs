/*
 * Keeps the local database in step with the cloud project for capture configurations, sessions and
 * labels. A download pass compares the cloud list cached on MainWindowSupport.Model.ConnectModel
 * with the local entities by identifier (Uuid for configurations and labels, ServerId for
 * sessions). It deletes local rows missing from the cloud, refreshes rows whose cloud LastModified
 * is later, and inserts rows only the cloud has, renaming a clashing local row first. An upload
 * pass then walks local entities by LocalStatus and pushes deletes, adds and updates to the cloud
 * through dao objects, also editing the cached cloud list. SyncSessions and SyncLabels reload the
 * cloud list and then run download before upload, and any failed load, save or cloud call throws
 * SyncException.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;

using DataStudio.Common.Exceptions;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Local;
using DataStudio.DataAccess.Cloud;
using DataStudio.Properties;
using LabelEntity = DataStudio.DataAccess.Local.LabelEntity;

namespace DataStudio.Support
{
    public static partial class DatabaseSupport
    {
        #region Capture Configuration Sync

        /// <summary>
        /// Clears a name clash before a cloud record is written locally. It looks for a local
        /// entity with a different Uuid that already carries the incoming cloud name, and if one is
        /// found it renames that local entity, not the incoming one. The rename is only queued in
        /// databaseContext; the caller's next SaveChanges stores it.
        /// </summary>
        private static void CheckCaptureConfigurationConstraints(CaptureConfigurationDao captureConfigurationDao, List<CaptureConfigurationDao> captureConfigurationDaos, List<CaptureConfigurationEntity> captureConfigurationEntities, DatabaseContext databaseContext)
        {
            //make sure there are no conflicts between local and cloud data before downloading cloud data locally
            LogManager.Info(string.Concat(Resources.LogTagSync, " Downloading sensor configuration - ", captureConfigurationDao.Name));
            //Naming constraint
            CaptureConfigurationEntity nameConflictedCaptureConfigurationEntity = captureConfigurationEntities.FirstOrDefault(c =>
                c.Uuid!=captureConfigurationDao.Uuid && c.Name.Equals(captureConfigurationDao.Name));
            // With no clash nothing is queued and the cloud name is kept as is.
            if (nameConflictedCaptureConfigurationEntity != null)
            {
                var names = captureConfigurationDaos.Select(c => c.Name).ToList();
                // The new name is made unique against the cloud names only, in the Parentheses
                // style, so the renamed local row cannot take a name any cloud configuration is
                // about to bring down.
                var newName = ObjectHelper.FindUniqueName(nameConflictedCaptureConfigurationEntity.Name, names, UniqueNameType.Parentheses, "", true);
                nameConflictedCaptureConfigurationEntity.Name = newName;
                // Update marks the renamed entity as modified in the caller's context, so the
                // rename is saved with the caller's next commit.
                databaseContext.Update(nameConflictedCaptureConfigurationEntity);
            }
        }

        /// <summary>
        /// Example: local Uuids A and B plus a row with no Uuid, cloud Uuids B and D. A is deleted,
        /// B is refreshed only if its cloud LastModified is later, D is inserted, and the row with
        /// no Uuid is left untouched.
        /// </summary>
        private static void SyncDownCaptureConfigurations()
        {
            List<CaptureConfigurationDao> captureConfigurationDaos = MainWindowSupport.Model.ConnectModel.CaptureConfigurations;
            List<CaptureConfigurationEntity> captureConfigurationEntities = GetCaptureConfigurationEntities();
            var cloudUuids = captureConfigurationDaos.Select(c => c.Uuid).ToList();
            // Rows without a Uuid are kept out of the comparison, so this pass never deletes or
            // matches them.
            var localUuids = captureConfigurationEntities.Where(c => c.Uuid.HasValue).Select(c => c.Uuid).ToList();

            using (var databaseContext = new DatabaseContext())
            {
                //Step 1. Delete capture configurations not at cloud
                var toBeDeletedUuids = localUuids.Except(cloudUuids).ToList();
                foreach (var uuid in toBeDeletedUuids)
                {
                    var captureConfigurationEntity =
                        captureConfigurationEntities.First(c => c.Uuid.Equals(uuid));
                    databaseContext.Remove(captureConfigurationEntity);
                    // Dropping the entity from the in-memory list as well keeps step 2 and the
                    // name checks from refreshing or renaming a row that is being deleted.
                    captureConfigurationEntities.Remove(captureConfigurationEntity);
                    LogManager.Info(string.Concat(Resources.LogTagSync, " Deleting sensor configuration - ", captureConfigurationEntity.Name));
                }
                // Deletions are committed on their own, so a failure here throws before any row is
                // renamed, changed or added.
                var results = SaveChanges(databaseContext);
                if (!results.Success)
                    throw new SyncException(CAPTURE_CONFIGURATION_NAME, results);

                //Step 2. Update local capture configurations which have different LastModified
                var toBeUpdatedCaptureConfigurations = new List<CaptureConfigurationEntity>();
                foreach (var captureConfigurationEntity in captureConfigurationEntities)
                {
                    var captureConfigurationDao =
                        captureConfigurationDaos.FirstOrDefault(c => c.Uuid.Equals(captureConfigurationEntity.Uuid));
                    // Skips local rows that have no matching cloud record.
                    if (captureConfigurationDao == null) continue;
                    // Only a strictly later cloud timestamp wins. On an equal or older cloud time
                    // the local row is left as it is, including any local edits waiting for
                    // upload.
                    if (captureConfigurationDao.LastModified > captureConfigurationEntity.LastModified)
                    {
                        // The clash check runs before the cloud name is copied in, so any other
                        // local row holding that name is renamed first.
                        CheckCaptureConfigurationConstraints(captureConfigurationDao, captureConfigurationDaos, captureConfigurationEntities, databaseContext);
                        // The new values are set on the entity now, but it is only attached to the
                        // context in step 4, after the renames are saved.
                        captureConfigurationEntity.SetCloudProperties(captureConfigurationDao);
                        toBeUpdatedCaptureConfigurations.Add(captureConfigurationEntity);
                    }
                }

                //Step 3. Add cloud capture configurations not at device
                var toBeAddedCaptureConfigurations = new List<CaptureConfigurationEntity>();
                var toBeAddedUuids = cloudUuids.Except(localUuids).ToList();
                foreach (var uuid in toBeAddedUuids)
                {
                    var captureConfigurationDao =
                        captureConfigurationDaos.First(c => c.Uuid.Equals(uuid));
                    CheckCaptureConfigurationConstraints(captureConfigurationDao, captureConfigurationDaos, captureConfigurationEntities, databaseContext);
                    // New rows are tied to the LocalId of the project currently open in the
                    // project explorer.
                    var localId = ProjectExplorerSupport.Model.CurrentProject.LocalId;
                    var captureConfigurationEntity = new CaptureConfigurationEntity(localId);
                    captureConfigurationEntity.SetCloudProperties(captureConfigurationDao);
                    toBeAddedCaptureConfigurations.Add(captureConfigurationEntity);
                }
                // At this point the context holds the renames queued by the clash checks. Saving
                // them first means renamed rows are stored before rows carrying the cloud names
                // are updated or added.
                results = SaveChanges(databaseContext);
                if (!results.Success)
                    throw new SyncException(CAPTURE_CONFIGURATION_NAME, results);

                //Step 4 update local entities
                foreach (var captureConfigurationEntity in toBeUpdatedCaptureConfigurations)
                    databaseContext.Update(captureConfigurationEntity);

                //step 5 add local entities
                foreach (var captureConfigurationEntity in toBeAddedCaptureConfigurations)
                    databaseContext.Add(captureConfigurationEntity);

                // Final commit of steps 4 and 5; a failure throws SyncException carrying the save
                // results.
                results = SaveChanges(databaseContext);
                if (!results.Success)
                    throw new SyncException(CAPTURE_CONFIGURATION_NAME, results);
            }
        }

        /// <summary>
        /// Pushes pending local changes to the cloud one entity at a time, chosen by LocalStatus;
        /// entities with any other status are not sent. Each cloud call runs before its local
        /// change is queued, and local changes are saved once at the end. A throw part way leaves
        /// earlier cloud calls done, while every local change of this pass is dropped with the
        /// context.
        /// </summary>
        private static void SyncUpCaptureConfigurations()
        {
            using (var databaseContext = new DatabaseContext())
            {
                var captureConfigurationDaos = MainWindowSupport.Model.ConnectModel.CaptureConfigurations;
                // Reading the entities again here picks up whatever the download pass saved.
                var captureConfigurationEntities = GetCaptureConfigurationEntities();
                foreach (var captureConfigurationEntity in captureConfigurationEntities)
                {
                    // Matched by Uuid; rows marked ToBeAdded get a new dao below instead of this
                    // match.
                    var captureConfigurationDao =
                        captureConfigurationDaos.FirstOrDefault(c => c.Uuid.Equals(captureConfigurationEntity.Uuid));
                    if (captureConfigurationEntity.LocalStatus == LocalStatus.ToBeDeleted)
                    {
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Removing sensor configuration - ",
                            captureConfigurationDao.Name));
                        // The cloud record is removed first, and the local row is queued for
                        // deletion only after that succeeds.
                        var results = captureConfigurationDao.Remove();
                        if (!results.Success)
                            throw new SyncException(CAPTURE_CONFIGURATION_NAME, results);
                        // Keeps the cached cloud list in step, so later code sees the deletion
                        // without reloading.
                        MainWindowSupport.Model.ConnectModel.CaptureConfigurations.Remove(captureConfigurationDao);
                        databaseContext.Remove(captureConfigurationEntity);
                    }
                    else if (captureConfigurationEntity.LocalStatus == LocalStatus.ToBeAdded)
                    {
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Adding sensor configuration - ",
                            captureConfigurationEntity.Name));
                        // The local entity becomes a business object that Map takes, mapped onto a
                        // dao bound to the current connection and selected project.
                        var captureConfiguration = new BusinessAccess.CaptureConfiguration(captureConfigurationEntity);
                        captureConfigurationDao = new CaptureConfigurationDao();
                        captureConfigurationDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection,
                            MainWindowSupport.Model.ConnectModel.SelectedProject);
                        captureConfigurationDao.Map(captureConfiguration);
                        var results = captureConfigurationDao.Add();
                        if (!results.Success)
                            throw new SyncException(CAPTURE_CONFIGURATION_NAME, results);
                        // The new dao joins the cached cloud list, so later lookups in this
                        // session can find it.
                        MainWindowSupport.Model.ConnectModel.CaptureConfigurations.Add(captureConfigurationDao);
                        // Copies the dao's cloud properties back onto the local entity after a
                        // successful add.
                        captureConfigurationEntity.SetCloudProperties(captureConfigurationDao);
                        databaseContext.Update(captureConfigurationEntity);
                    }
                    else if (captureConfigurationEntity.LocalStatus == LocalStatus.ToBeUpdated)
                    {
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Updating sensor configuration - ",
                            captureConfigurationEntity.Name));
                        var captureConfiguration = new BusinessAccess.CaptureConfiguration(captureConfigurationEntity);
                        // Reuses the dao matched above, so the changes go to the existing cloud
                        // record.
                        captureConfigurationDao.Map(captureConfiguration);
                        var results = captureConfigurationDao.Update();
                        if (!results.Success)
                            throw new SyncException(CAPTURE_CONFIGURATION_NAME, results);
                        captureConfigurationEntity.SetCloudProperties(captureConfigurationDao);
                        databaseContext.Update(captureConfigurationEntity);
                    }
                }

                // One save covers every local delete and update queued in this pass.
                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(CAPTURE_CONFIGURATION_NAME, r);
            }
        }
        #endregion

        #region Session and Label Sync
        /// <summary>
        /// Does nothing when no cloud project is selected. Otherwise it reloads the cached session
        /// list and then downloads before uploading, so the upload pass reads local rows that
        /// already carry the cloud changes.
        /// </summary>
        public static void SyncSessions()
        {
            if (MainWindowSupport.Model.ConnectModel.SelectedProject == null) return;
            LogManager.Info("Syncing sessions");
            var result = MainWindowSupport.Model.ConnectModel.LoadSessionList();
            // A failed load throws a SyncException without save results, before any local row is
            // touched.
            if (!result)
                throw new SyncException(SESSION_NAME);
            SyncDownSessions();
            SyncUpSessions();
        }

        /// <summary>
        /// Same rule as the configuration check, but sessions are matched by ServerId rather than
        /// Uuid. A local session with another ServerId that already uses the incoming name is
        /// renamed to a name unique among the cloud session names, and the rename is queued in the
        /// caller's context.
        /// </summary>
        private static void CheckSessionConstraint(SessionDao sessionDao, List<SessionDao> sessionDaos, List<SessionEntity> sessionEntities, DatabaseContext databaseContext)
        {
            //Make sure there are no conflicts between local and cloud data before downloading cloud data locally
            LogManager.Info(string.Concat(Resources.LogTagSync, " Downloading session - ", sessionDao.Name));
            //Naming constraint
            SessionEntity nameConflictedSessionEntity = sessionEntities.FirstOrDefault(c =>
                    c.ServerId!=sessionDao.ServerId &&
                    c.Name.Equals(sessionDao.Name));
            if (nameConflictedSessionEntity != null)
            {
                var names = sessionDaos.Select(c => c.Name).ToList();
                var newName = ObjectHelper.FindUniqueName(nameConflictedSessionEntity.Name, names, UniqueNameType.Parentheses, "", true);
                nameConflictedSessionEntity.Name = newName;
                databaseContext.Update(nameConflictedSessionEntity);
            }
        }

        /// <summary>
        /// Download pass for sessions, with the same five steps as SyncDownCaptureConfigurations
        /// but keyed by ServerId. Being public, it can run without the reload done by SyncSessions,
        /// in which case it compares against whatever ProjectSessions already holds.
        /// </summary>
        public static void SyncDownSessions()
        {
            using (var databaseContext = new DatabaseContext())
            {
                List<SessionDao> sessionDaos = MainWindowSupport.Model.ConnectModel.ProjectSessions;
                List<SessionEntity> sessionEntities = GetSessionEntities();
                var cloudIds = sessionDaos.Select(c => c.ServerId).ToList();
                // Sessions without a ServerId stay out of the comparison and are neither deleted
                // nor matched here.
                var localIds = sessionEntities.Where(c => c.ServerId.HasValue).Select(c => c.ServerId).ToList();

                //Step 1. Delete sessions not at cloud
                var toBeDeletedIds = localIds.Except(cloudIds).ToList();
                foreach (var serverId in toBeDeletedIds)
                {
                    var sessionEntity = sessionEntities.First(c => c.ServerId.Equals(serverId));
                    databaseContext.Remove(sessionEntity);
                    // Removing the session from the list keeps the later steps and name checks
                    // from touching it.
                    sessionEntities.Remove(sessionEntity);
                    LogManager.Info(string.Concat(Resources.LogTagSync, " Deleting session - ", sessionEntity.Name));
                }
                // Deletions are committed first; a failure throws before any session is renamed or
                // added.
                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(SESSION_NAME, r);

                //Step 2. Update local sessions which have different LastModified
                var toBeUpdatedSessions = new List<SessionEntity>();
                foreach (var sessionEntity in sessionEntities)
                {
                    var sessionDao =
                        sessionDaos.FirstOrDefault(c => c.ServerId.Equals(sessionEntity.ServerId));
                    if (sessionDao == null) continue;
                    // Only a strictly later cloud time overwrites the local session.
                    if (sessionDao.LastModified > sessionEntity.LastModified)
                    {
                        // Renames any other local session holding the incoming name before the
                        // cloud values are copied in.
                        CheckSessionConstraint(sessionDao, sessionDaos, sessionEntities, databaseContext);
                        sessionEntity.SetCloudProperties(sessionDao);
                        toBeUpdatedSessions.Add(sessionEntity);
                    }
                }

                //Step 3. Add cloud sessions not at device
                var toBeAddedSessions = new List<SessionEntity>();
                var toBeAddedIds = cloudIds.Except(localIds).ToList();
                foreach (var serverId in toBeAddedIds)
                {
                    var sessionDao =
                        sessionDaos.First(c => c.ServerId.Equals(serverId));
                    CheckSessionConstraint(sessionDao, sessionDaos, sessionEntities, databaseContext);
                    // New sessions take the LocalId of the project open in the project explorer.
                    var sessionEntity = new SessionEntity(ProjectExplorerSupport.Model.CurrentProject.LocalId);
                    sessionEntity.SetCloudProperties(sessionDao);
                    toBeAddedSessions.Add(sessionEntity);
                }
                // Stores the renames queued by the clash checks before updated and added sessions
                // are attached in steps 4 and 5.
                r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(SESSION_NAME, r);

                //Step 4 update local entities
                foreach (var sessionEntity in toBeUpdatedSessions)
                    databaseContext.Update(sessionEntity);

                //step 5 add local entities
                foreach (var sessionEntity in toBeAddedSessions)
                    databaseContext.Add(sessionEntity);

                // Final commit of the refreshed and new sessions.
                r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(SESSION_NAME, r);
            }
        }

        /// <summary>
        /// Upload pass for sessions, following SyncUpCaptureConfigurations but matching by
        /// ServerId. Nothing local is saved unless every cloud call in the loop succeeds.
        /// </summary>
        private static void SyncUpSessions()
        {
            using (var databaseContext = new DatabaseContext())
            {
                var sessionDaos = MainWindowSupport.Model.ConnectModel.ProjectSessions;
                var sessionEntities = GetSessionEntities();
                foreach (var sessionEntity in sessionEntities)
                {
                    // Rows marked ToBeAdded get a new dao below instead of this match.
                    var sessionDao =
                        sessionDaos.FirstOrDefault(c => c.ServerId.Equals(sessionEntity.ServerId));
                    if (sessionEntity.LocalStatus == LocalStatus.ToBeDeleted)
                    {
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Removing session - ", sessionDao.Name));
                        // The cloud session is removed before the local row is queued for
                        // deletion.
                        var results = sessionDao.Remove();
                        if (!results.Success)
                            throw new SyncException(SESSION_NAME, results);
                        // Keeps ProjectSessions in step with the cloud without reloading it.
                        MainWindowSupport.Model.ConnectModel.ProjectSessions.Remove(sessionDao);
                        databaseContext.Remove(sessionEntity);
                    }
                    else if (sessionEntity.LocalStatus == LocalStatus.ToBeAdded)
                    {
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Adding session - ", sessionEntity.Name));
                        var session = new BusinessAccess.Session(sessionEntity);
                        sessionDao = new SessionDao();
                        // The new dao is bound to the current connection and selected project
                        // before mapping, then sent with Add.
                        sessionDao.Initialize(MainWindowSupport.Model.ConnectModel.Connection,
                            MainWindowSupport.Model.ConnectModel.SelectedProject);
                        sessionDao.Map(session);
                        var results = sessionDao.Add();
                        if (!results.Success)
                            throw new SyncException(SESSION_NAME, results);
                        MainWindowSupport.Model.ConnectModel.ProjectSessions.Add(sessionDao);
                        // Copies the dao's cloud properties back onto the local session once the
                        // cloud add has succeeded.
                        sessionEntity.SetCloudProperties(sessionDao);
                        databaseContext.Update(sessionEntity);
                    }
                    else if (sessionEntity.LocalStatus == LocalStatus.ToBeUpdated)
                    {
                        LogManager.Info(string.Concat(Resources.LogTagSync, " Updating session - ", sessionEntity.Name));
                        var session = new BusinessAccess.Session(sessionEntity);
                        // Maps local changes onto the existing dao so Update targets that cloud
                        // session.
                        sessionDao.Map(session);
                        var results = sessionDao.Update();
                        if (!results.Success)
                            throw new SyncException(SESSION_NAME, results);
                        sessionEntity.SetCloudProperties(sessionDao);
                        databaseContext.Update(sessionEntity);
                    }
                }

                // Single save for all local deletes and updates of this pass.
                var r = SaveChanges(databaseContext);
                if (!r.Success)
                    throw new SyncException(SESSION_NAME, r);
            }
        }

        /// <summary>
        /// Guarded by IsCloudProjectConnected, unlike SyncSessions, which checks SelectedProject.
        /// It reloads the label list, throws if that fails, and then runs download before upload.
        /// </summary>
        public static void SyncLabels()
        {
            if (!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
                return;
            LogManager.Info("Syncing labels");
            var result = MainWindowSupport.Model.ConnectModel.LoadLabelValueList();
            if (!result)
                throw new SyncException(LABEL_NAME);
            SyncDownLabels();
            SyncUpLabels();
        }

        /// <summary>
        /// Same renaming rule as for configurations, matched by Uuid. A local label with another
        /// Uuid that already uses the incoming name is renamed, and the rename is queued in the
        /// caller's context for its next save.
        /// </summary>
        private static void CheckLabelConstraint(LabelDao labelDao, List<LabelDao> labelDaos, List<LabelEntity> labelEntities, DatabaseContext databaseContext)
        {
            //Make sure there are no conflicts between local and cloud data before downloading cloud data locally
            LogManager.Info(string.Concat(Resources.LogTagSync, " Downloading label - ", labelDao.Name));
            // Naming constraint
            LabelEntity nameConflictedLabelEntity = labelEntities.FirstOrDefault(c =>
                    c.Uuid != labelDao.Uuid &&
                    c.Name.Equals(labelDao.Name));
            if (nameConflictedLabelEntity != null)
            {
                var names = labelDaos.Select(c => c.Name).ToList();
                // Unlike the other two checks, FindUniqueName is called here with
                // UniqueNameType.None instead of Parentheses, still made unique against the cloud
                // label names.
                var newName = ObjectHelper.FindUniqueName(nameConflictedLabelEntity.Name, names, UniqueNameType.None, "", true);
                nameConflictedLabelEntity.Name = newName;
                databaseContext.Update(nameConflictedLabelEntity);
            }
        }
        #endregion
    }
}

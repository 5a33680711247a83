using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DataStudio.BusinessAccess;
using DataStudio.Common.Exceptions;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Models.Common;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Properties;
using DataStudio.Views.LabelExplorer;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Support
{
  public static class LabelExplorerSupport
  {
    #region Models

    /// <summary>
    /// Summary information for the main segment list in label explorer
    /// </summary>
    public static SegmentExplorerModel ModelPrimarySession = new SegmentExplorerModel();

    /// <summary>
    /// Summary information for the comparison segment list in label explorer
    /// </summary>
    public static SegmentExplorerModel ModelSecondarySession = new SegmentExplorerModel();

    /// <summary>
    /// Overall information for the label explorer display
    /// </summary>
    public static LabelExplorerModel Model = new LabelExplorerModel();
    #endregion

    #region File operations

    #region Reload project prep

    /// <summary>
    /// Checks if it is ok to reload the project explorer, by checking for unsaved changes,
    /// and whether or not the user is currently recording
    /// </summary>
    /// <param name="featureName">the name of the feature trying to be accessed, used in error message</param>
    /// <returns></returns>
    public static async Task<bool> IsReloadProjectReady(string featureName)
    {
      // check for unsaved changes
      var isSaveCheckOk = await CheckForChanges();
      // Recording is checked only after the unsaved changes are settled; a Cancel in the save
      // prompt stops here.
      if (!isSaveCheckOk)
      {
        return false;
      }

      // check for open capture models
      var isRecording = await CaptureDataSupport.Model.GetIsRecordingStatus();
      if (isRecording)
      {
        var message = String.Format("You are currently recording sensor data from a device. In order to {0} you must stop the current recording." + "\n\nDo you want to stop the current recording now?", featureName);
        // This only offers to stop the recording and always returns false, so the caller has to be
        // started again afterwards.
        await CaptureDataSupport.StopRecordingPrompt(message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Checks for unsaved changes, with chance to load values again if a sync operation is needed
    /// </summary>
    /// <returns></returns>
    public static async Task<bool> CheckForChanges()
    {
      if (Model.CaptureNeedSaving)
      {
        // Passing an empty prompt uses the default save message, and true switches to label mode
        // first.
        var isSaveCheckOk = await CheckSave("", true);
        if (!isSaveCheckOk)
        {
          return false;
        }

        // if we have unsaved work, then we may have made changes that require another sync operation, so we need to do a quick sync
        var isLoadSuccessful = LoadCaptureValuesNoSync(Model.CurrentFileInfo);
        if (!isLoadSuccessful)
        {
          // don't allow this to happen, close the capture without saving
          MainWindowSupport.CloseCapture();
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Checks whether or not we want to save changes if we are edit mode. Should be called before switching to a different project,
    /// new file, different model, or reloading model
    /// </summary>
    /// <param name="localMessagePrompt">local messageprompt, defaults to DataStudio.Properties.Resources.MessageSaveChanges</param>
    /// <param name="isChangeMode">whether or not to do the change mode operation</param>
    /// <returns></returns>
    public static async Task<bool> CheckSave(string localMessagePrompt = "", bool isChangeMode = true)
    {
      // no unsaved changes, go ahead and proceed
      if (!Model.CaptureNeedSaving)
      {
        return true;
      }
      if (isChangeMode)
      {
        // Switches to label mode before the prompt appears, so the user sees the edits being asked
        // about.
        await MainWindowSupport.ChangeMode(ApplicationMode.Label);
      }

      var messagePrompt = Resources.MessageSaveChanges;
      var messageNull = string.IsNullOrEmpty(localMessagePrompt);
      // An empty or null prompt falls back to the shared resource text.
      var messageToDisplay = (!messageNull) ? localMessagePrompt : messagePrompt;
      // Yes saves, No discards, and Cancel or closing the dialog blocks the caller's action.
      switch (MessageBox.Show(messageToDisplay, "Unsaved Work", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning))
      {
        case MessageBoxResult.Yes:
          await SaveChanges();
          // A save that fails or is refused leaves CaptureNeedSaving set, so the caller gets false
          // and stops rather than going on as if the work were kept.
          return !Model.CaptureNeedSaving;
        case MessageBoxResult.No:
          // Choosing No drops the unsaved state without reloading, so the caller can go ahead and
          // replace the current values.
          Model.CaptureNeedSaving = false;
          return true;
        case MessageBoxResult.Cancel:
          return false;
      }

      // Reached only if the dialog returns something other than Yes, No or Cancel; this counts as
      // a cancel.
      return false;
    }

    /// <summary>
    /// Saves changes if save is enabled
    /// </summary>
    public static async Task SaveChanges()
    {
      // Save is disabled while a save is running, so a second click returns here.
      if (!Model.IsSaveEnabled)
      {
        return;
      }

      // disable save button temporarily, to prevent double clicking and reentry
      Model.IsSaveEnabled = false;

      // The button stays disabled until SaveFile finishes, including any dialogs it opens.
      await SaveFile();

      // enable save button, if there's no further unsaved changes
      Model.IsSaveEnabled = Model.CaptureNeedSaving;
    }

    /// <summary>
    /// Save the label changes to the datafile in the project file folder.
    /// </summary>
    public static async Task SaveFile()
    {
      if (Model.CurrentFileInfo == null)
      {
        return;
      }

      // true means online rights are needed as well. Without an active subscription, sign-in,
      // cloud sync and a cloud-connected project, the save is skipped and the upgrade window is
      // shown.
      var hasAccess = CheckUserStatus("edit segments and metadata", true);
      if (!hasAccess)
      {
        return;
      }

      // can only edit online segments in cloud project
      if (!MainWindowSupport.Model.ConnectModel.CanEditOffline)
      {
        // Plans that cannot edit offline may save only captures that already exist in the cloud.
        if (Model.CurrentFileInfo.ServerState == ServerState.LocalOnly)
        {
          var statusModel = new SubscriptionUpgradeModel(LogSubscriptionLimitType.FileUploadRequired)
          {
            Message = $"In order to edit segments and metadata when using {MainWindowSupport.Model.ConnectModel.SubscriptionName} you must first upload your capture file to the cloud. Upgrade your subscription to edit segments and metadata offline."
          };
          MainWindowSupport.SubscriptionUpgradeWindow(statusModel);
          return;
        }
      }

      await Save();
    }

    /// <summary>
    /// Save all changes to segments, metadata, and notes
    /// </summary>
    public static async Task Save()
    {
      // Business rules are checked before anything is written, so invalid data leaves nothing
      // partly saved.
      if (!Model.CheckBusinessRules())
      {
        return;
      }

      var isLabelValuesSaveSuccessful = await SaveCaptureValueChanges();
      if (!isLabelValuesSaveSuccessful)
      {
        return;
      }

      // Cleared only after every label and metadata write has succeeded. Any failure keeps the
      // unsaved state, which CheckSave uses to report that the save did not complete.
      Model.CaptureNeedSaving = false;
    }
    #endregion

    #region Permission check

    /// <summary>
    /// Check if the user has the rights to create new segments or update metadata,
    /// either using project explorer selection or label explorer selections
    /// </summary>
    /// <returns>whether or not the user has permission</returns>
    public static bool CheckUserStatus(string featureName, bool isOnlineRequired)
    {
      var subscriptionName = MainWindowSupport.Model.ConnectModel.SubscriptionName;

      // check if the user has a valid subscription
      if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
      {
        var invalidSubscriptionMessage = $"In order to {featureName} you must have an active subscription. Activate your subscription to {featureName}.";
        // An invalid subscription record gets its own message about updating the app, replacing
        // the generic activation text.
        if (!MainWindowSupport.Model.ConnectModel.IsSubscriptionValid)
        {
          invalidSubscriptionMessage = $"Your subscription details could not be loaded. This may mean you need to update the {Resources.AppTitle} to the latest version. You can click 'Check For Updates' under the 'Help' menu option to check for the latest version of the {Resources.AppTitle}.";
        }
        var invalidSubscriptionModel = new SubscriptionUpgradeModel(LogSubscriptionLimitType.InactiveSubscription)
        {
          Message = invalidSubscriptionMessage
        };
        MainWindowSupport.SubscriptionUpgradeWindow(invalidSubscriptionModel);
        return false;
      }

      if (!isOnlineRequired)
      {
        return true;
      }

      // check if the user is logged in
      if (!MainWindowSupport.Model.ConnectModel.CanEditOffline)
      {
        // The checks run in order: sign-in, then cloud sync, then project upload. Only the first
        // one that fails is reported.
        if (!MainWindowSupport.Model.ConnectModel.Connected)
        {
          var signInStatus = new SubscriptionUpgradeModel(LogSubscriptionLimitType.SignInRequired);
          signInStatus.Message = $"In order to {featureName} when using {subscriptionName} you must be signed in. Sign in or upgrade your subscription to {featureName} offline.";
          SubscriptionUpgradeModel statusModel = signInStatus;
          MainWindowSupport.SubscriptionUpgradeWindow(statusModel);
          return false;
        }

        // check if the user has project sync enabled
        if (!MainWindowSupport.Model.ConnectModel.IsProjectSyncEnabled)
        {
          var projectSyncSubscriptionModel = new SubscriptionUpgradeModel(LogSubscriptionLimitType.CloudSyncRequired);
          projectSyncSubscriptionModel.Message = $"In order to {featureName} when using {subscriptionName} cloud sync must be enabled. Enable cloud sync or upgrade your subscription to {featureName} offline.";
          SubscriptionUpgradeModel statusModel = projectSyncSubscriptionModel;
          MainWindowSupport.SubscriptionUpgradeWindow(statusModel);
          return false;
        }

        // check if the cloud project is cloud-connected
        if (!MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
        {
          var projectSyncSubscriptionModel = new SubscriptionUpgradeModel(LogSubscriptionLimitType.ProjectUploadRequired);
          projectSyncSubscriptionModel.Message = $"In order to {featureName} when using {subscriptionName} you must first upload your project to the cloud. Upload your project or upgrade your subscription to {featureName} offline.";
          SubscriptionUpgradeModel statusModel = projectSyncSubscriptionModel;
          MainWindowSupport.SubscriptionUpgradeWindow(statusModel);
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Check if files are local-only if the user is working online
    /// </summary>
    /// <param name="captures"></param>
    /// <returns></returns>
    public static bool CheckFilesOnline(List<Capture> captures)
    {
      var subscriptionName = MainWindowSupport.Model.ConnectModel.SubscriptionName;
      if (!MainWindowSupport.Model.ConnectModel.CanEditOffline)
      {
        // A single local-only capture in the list blocks the whole batch.
        if (captures.Any(c => c.ServerState == ServerState.LocalOnly))
        {
          var fileUploadSubscriptionModel = new SubscriptionUpgradeModel(LogSubscriptionLimitType.FileUploadRequired);
          fileUploadSubscriptionModel.Message = $"In order to add segments when using {subscriptionName} you must first upload your capture file(s) to the cloud. Upgrade your subscription to add segments offline.";
          MainWindowSupport.SubscriptionUpgradeWindow(fileUploadSubscriptionModel);
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Check project segment limit. Currently only enforced for cloud projects.
    /// </summary>
    /// <returns></returns>
    public static bool CheckMaxProjectSegments(int segmentTotal)
    {
      var subscriptionName = MainWindowSupport.Model.ConnectModel.SubscriptionName;
      var max = MainWindowSupport.Model.ConnectModel.MaxProjectSegments;
      // A null maximum means no limit. For example, a maximum of 5,000 rejects a total of 5,001
      // but accepts exactly 5,000.
      if (max != null && segmentTotal > max)
      {
        var subscriptionModel = new SubscriptionUpgradeModel(LogSubscriptionLimitType.MaxSegmentsImport);
        subscriptionModel.Message = $"Attempted to import a project with {segmentTotal:N0} segments. The maximum number of segments for {subscriptionName} is {max.Value:N0}. Upgrade your subscription to import this project.";
        SubscriptionUpgradeModel statusModel = subscriptionModel;
        MainWindowSupport.SubscriptionUpgradeWindow(statusModel);
        return false;
      }
      return true;
    }

    #endregion

    #region Segment edit

    /// <summary>
    /// Saves changes to segment labels and metadata values to the database 
    /// and syncs metadata with cloud if the project is a cloud project.<br></br>
    /// <b>Note:</b> We must saveSegmentLabels to the file before we attempt to <see cref="Common.Data.ProjectData.UpdateCaptureMetadataValuesBatch">UpdateCaptureMetadataValuesBatch</see>, because 
    /// adding or removing a label definition could occur in between the two DAL functions. This could result in 
    /// a error since CaptureMetadataValueEntity has a foreign key for label definitions.
    /// </summary>
    private static async Task<bool> SaveCaptureValueChanges()
    {
      // show progress dialog
      var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Saving segments/metadata...");
      // The dialog cannot be cancelled because the save runs as several batches in sequence, and
      // stopping partway would leave some of them unapplied.
      controller.SetCancelable(false);

      var isSaveSuccessful = false;
      try
      {
        isSaveSuccessful = await Task.Run(() =>
        {
          // get list of changes
          var addedLabelValues = Model.CaptureLabelValueList.Where(c => c.SaveStatus == Enumerations.SaveStatus.DeleteCheck).ToList();
          var updatedLabelValues = Model.CaptureLabelValueList.Where(c => c.SaveStatus == Enumerations.SaveStatus.UpdateCheck).ToList();
          var removedMetadataValues = Model.CaptureMetadataValueList.Where(c => c.SaveStatus == Enumerations.SaveStatus.DeleteCheck).ToList();
          var updatedMetadataValues = Model.CaptureMetadataValueList.Where(c => c.SaveStatus == Enumerations.SaveStatus.UpdateCheck).ToList();

          // Counted before any write, because a successful delete removes items from
          // CaptureMetadataValueList. The total later decides whether the cloud last-modified time
          // is updated.
          var totalSavesNeeded = addedLabelValues.Count + updatedLabelValues.Count + removedMetadataValues.Count + updatedMetadataValues.Count;

          // save label values
          controller.SetMessage($"Saving primary session segments...");
          // Segments are saved before metadata, as the summary explains, because metadata rows
          // hold a foreign key to label definitions.
          var isLabelValueSaveSuccessful = ModelPrimarySession.SavePendingChanges();
          if (!isLabelValueSaveSuccessful)
          {
            return false;
          }

          controller.SetMessage($"Saving secondary session segments...");
          // If the primary session fails, the secondary session is never saved. A secondary
          // failure happens after the primary has already been written.
          isLabelValueSaveSuccessful = ModelSecondarySession.SavePendingChanges();
          if (!isLabelValueSaveSuccessful)
          {
            return false;
          }

          // update metadata
          controller.SetMessage("Saving metadata...");

          // Taken before the batches run, so it still counts removals after they have been taken
          // out of the list.
          var totalMetadataChanges = updatedMetadataValues.Count + removedMetadataValues.Count;

          // remove changed metadata
          if (removedMetadataValues.Count > 0)
          {
            var deleteResult = ProjectExplorerSupport.Model.CurrentProject.RemoveCaptureMetadataValuesBatch(removedMetadataValues);
            if (deleteResult.Success)
            {
              foreach (var removedMetadataValue in removedMetadataValues)
              {
                // Items are removed from the in-memory list only after the database delete
                // succeeds, so a failed delete keeps them for another try.
                Model.CaptureMetadataValueList.Remove(removedMetadataValue);
              }
            }
            else
            {
              deleteResult.PrintErrorToast("Could not delete metadata");
              return false;
            }
          }

          // poll the database to see what new metadata values were added to the database
          var captureFile = Model.CurrentFileInfo;
          // The database is read again because segment saves may have created metadata rows.
          // Matching these by label id lets an edit update an existing row instead of adding a
          // duplicate.
          var newMetadataValueEntities = DatabaseSupport.GetCaptureMetadataValueEntities(captureFile).Where(c => c.LocalStatus != LocalStatus.ToBeDeleted).ToList();
          foreach (var updatedMetadataValue in updatedMetadataValues)
          {
            // Only the first entity with the same label is used, one row per label.
            var entity = newMetadataValueEntities.FirstOrDefault(c => c.Label == updatedMetadataValue.Label.LocalId);
            if (entity != null)
            {
              updatedMetadataValue.LocalId = entity.Id;
              updatedMetadataValue.Uuid = entity.Uuid;
            }
          }

          // Values still without a local id after matching are new and are inserted. The rest are
          // updated in place.
          var metadataValuesToBeAdded = updatedMetadataValues.Where(c => c.LocalId is null).ToList();
          var metadataValuesToBeUpdated = updatedMetadataValues.Where(c => c.LocalId != null).ToList();

          // add changed or new metadata
          if (metadataValuesToBeAdded.Count > 0)
          {
            var metadataAddResult = ProjectExplorerSupport.Model.CurrentProject.AddCaptureMetadataValuesBatch(metadataValuesToBeAdded);
            if (!metadataAddResult.Success)
            {
              metadataAddResult.PrintErrorToast("Could not add metadata");
              return false;
            }
          }

          // update changed metadata
          if (metadataValuesToBeUpdated.Count > 0)
          {
            var metadataUpdateResult = ProjectExplorerSupport.Model.CurrentProject.UpdateCaptureMetadataValuesBatch(metadataValuesToBeUpdated);
            if (!metadataUpdateResult.Success)
            {
              metadataUpdateResult.PrintErrorToast("Could not update metadata");
              return false;
            }
          }

          // reload capture file details and LabelExplorer segment totals
          controller.SetMessage("Loading file status...");
          // The project-wide metadata reload happens only when metadata changed, because it covers
          // every capture file.
          if (totalMetadataChanges > 0)
          {
            ProjectExplorerSupport.LoadCaptureMetadataValues(ProjectExplorerSupport.Model.CaptureFileInfos);

            // reload metadata column if we changed the current group selection
            if (MainWindowSupport.Model.ProjectPropertiesModel.IsGroupSelected)
            {
              var isCurrentGroupUpdated = updatedMetadataValues.Any(m => m.Label.LocalId == MainWindowSupport.Model.ProjectPropertiesModel.SelectedGrouplabel.LocalId)
                                          || removedMetadataValues.Any(m => m.Label.LocalId == MainWindowSupport.Model.ProjectPropertiesModel.SelectedGrouplabel.LocalId);
              if (isCurrentGroupUpdated)
              {
                // Column bindings are UI objects, so they are rebuilt on the UI thread while this
                // work runs on a worker thread.
                ObjectHelper.ThreadInvoke(() => ProjectExplorerSupport.ReloadProjectExplorerColumnBindings());
              }
            }
          }

          // if saving changes to a cloud project, update cloud/file last modified
          if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected && captureFile.ServerState != ServerState.LocalOnly)
          {
            // cloud files have already been updated at this point from adding/updating segments, but we will do it again here
            // anyway in case we needed to enter edit mode before making a change
            if (totalSavesNeeded > 0)
            {
              // Skipped when nothing was pending, so opening and saving without edits leaves the
              // cloud timestamp alone.
              captureFile.UpdateLastModified();
            }
          }

          ObjectHelper.ThreadInvoke(() =>
          {
            RefreshSegmentSortDescriptions();
          });

          return true;
        });
      }
      catch (Exception e)
      {
        LogManager.Error(e.Message);
        LogManager.ErrorToast("Could not save changes. See event log for details");
      }

      // The progress dialog is closed on both success and failure before the result is returned.
      await controller.CloseAsync();
      return isSaveSuccessful;
    }
    #endregion
    #endregion

    #region Edit segment metadata
    /// <summary>
    /// Loads new segment label selection screen
    /// </summary>
    public static async void EditSegmentLabel()
    {
      // This is async void, so callers cannot await it, and any exception after the await goes to
      // the synchronization context.
      if (Model.SelectedSessionModel.SelectedCaptureLabelValues.Count == 0) return;

      var parentWindow = MainWindowSupport.CurrentWindow;
      await ChildWindowManager.ShowChildWindowAsync(parentWindow, new SelectLabelFromSelectedSegmentsWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
    }

    /// <summary>
    /// Loads new segment location screen to change location with video player
    /// </summary>
    public static async Task EditSegmentLocation()
    {
      if (!Model.SelectedSessionModel.IsSingleSegmentModelSelected) return;

      var segment = Model.SelectedSessionModel.CurrentSegmentModel;
      if (segment == null) return;

      // Changing the location of a locked session is refused here; CheckSessionLocked returns
      // false in that case.
      var result = SessionSupport.CheckSessionLocked(Model.SelectedSessionModel?.CurrentSession, SessionLockType.Location);
      if (!result) return;
      var parentWindow = MainWindowSupport.CurrentWindow;
      await ChildWindowManager.ShowChildWindowAsync(parentWindow, new EditLocationWindow(segment), ChildWindowManager.OverlayFillBehavior.FullWindow);
    }
    #endregion
    #region Adjust

    /// <summary>
    /// Loads list of segment models that are applicable for adjusting
    /// </summary>
    public static List<SegmentModel> LoadSegmentModels()
    {
      // An empty selection returns before the lock check, so no lock prompt appears.
      var segmentModels = Model.SelectedSessionModel.SelectedCaptureLabelValues.Select(c => c.SegmentModel).ToList();
      if (segmentModels.Count == 0) return segmentModels;

      // if this is an auto session check that the session is unlocked before allowing any changes
      if (Model.SelectedSessionModel?.CurrentSession?.IsAuto == true)
      {
        var result = SessionSupport.CheckSessionLocked(Model.SelectedSessionModel?.CurrentSession, SessionLockType.Location);
        // A locked session returns an empty list, which callers treat the same as having no
        // selection.
        if (!result) return new List<SegmentModel>();
      }

      return segmentModels;
    }

    /// <summary>
    /// Loads new adjust segment location screen
    /// </summary>
    public static async Task AdjustSegmentLocation()
    {
      var result =  SessionSupport.CheckSessionLocked(Model.SelectedSessionModel.CurrentSession, SessionLockType.Location);
      if (!result) return;
      var segmentModels = LoadSegmentModels();
      if (segmentModels.Count == 0) return;

      var parentWindow = MainWindowSupport.CurrentWindow;
      await ChildWindowManager.ShowChildWindowAsync(parentWindow, new AdjustLocationWindow(segmentModels), ChildWindowManager.OverlayFillBehavior.FullWindow);
    }

    /// <summary>
    /// Loads new adjust segment length screen
    /// </summary>
    public static async Task AdjustSegmentLength()
    {
      var result = SessionSupport.CheckSessionLocked(Model.SelectedSessionModel.CurrentSession, SessionLockType.Location);
      if (!result) return;
      var segmentModels = LoadSegmentModels();
      if (segmentModels.Count == 0) return;

      var parentWindow = MainWindowSupport.CurrentWindow;
      await ChildWindowManager.ShowChildWindowAsync(parentWindow, new AdjustLengthWindow(segmentModels), ChildWindowManager.OverlayFillBehavior.FullWindow);
    }

    /// <summary>
    /// Loads new adjust segment size screen
    /// </summary>
    public static async Task AdjustSegmentSize()
    {
      var result = SessionSupport.CheckSessionLocked(Model.SelectedSessionModel.CurrentSession, SessionLockType.Location);
      if (!result) return;
      var segmentModels = LoadSegmentModels();
      if (segmentModels.Count == 0) return;

      var parentWindow = MainWindowSupport.CurrentWindow;
      await ChildWindowManager.ShowChildWindowAsync(parentWindow, new AdjustSizeWindow(segmentModels), ChildWindowManager.OverlayFillBehavior.FullWindow);
    }

    #endregion

    #region Segment statistics
    /// <summary>
    /// View Segment Statistics
    /// </summary>
    public static async Task ViewSegmentStatistics()
    {
      // if the statistics window is already opened, close the window
      if (SegmentStatisticsSupport.Model.IsSummaryWindowOpen)
      {
        SegmentStatisticsSupport.Model.SummaryWindow.Close();
        return;
      }

      // if sensor list has not been loaded yet, show column selection screen
      if (SegmentStatisticsSupport.Model.SensorStatisticSummaryList.Count == 0)
      {
        // select column(s) selected in main window
        var sensors = GraphSupport.Model.RemoteDeviceSensors.ToList();

        var parentWindow = MainWindowSupport.CurrentWindow;
        await ChildWindowManager.ShowChildWindowAsync(parentWindow, new ColumnSelectSegmentStatisticsWindow(sensors), ChildWindowManager.OverlayFillBehavior.FullWindow);
        return;
      }
      // otherwise, start segment summary application (after sensor list has loaded)

      SegmentStatisticsSupport.LoadWindow();
    }

    #endregion

    #region New Segments
    /// <summary>
    /// Creates the default segments for each location, one per auto-add label if any are set
    /// </summary>
    public static List<CaptureLabelValue> GetDefaultCaptureLabelValues(List<Tuple<int, int>> locationList, Capture capture, Session session)
    {
      var defaultCaptureLabelValues = new List<CaptureLabelValue>();

      // default
      if (Model.AutoAddSegmentLabels.Count == 0)
      {
        // no default label id set or label value id set
        foreach (var tuple in locationList)
        {
          // calculate default segment start/endpo
          var startSequence = tuple.Item1;
          var endSequence = tuple.Item2;

          // UpdateCheck marks these as pending, so the next save writes them.
          var captureLabelValue = new CaptureLabelValue(capture, session, null, null, null)
          {
            CaptureSampleSequenceStart = startSequence,
            CaptureSampleSequenceEnd = endSequence,
            SaveStatus = Enumerations.SaveStatus.UpdateCheck
          };
          defaultCaptureLabelValues.Add(captureLabelValue);
        }
      }
      else
      {
        foreach (var defaultLabelValue in Model.AutoAddSegmentLabels.OrderBy(s => s.Label.Name))
        {
          foreach (var tuple in locationList)
          {
            // calculate default segment start/end
            var startSequence = tuple.Item1;
            var endSequence = tuple.Item2;

            var captureLabelValue = new CaptureLabelValue(capture, session, defaultLabelValue.Label, defaultLabelValue, null)
            {
              CaptureSampleSequenceStart = startSequence,
              CaptureSampleSequenceEnd = endSequence,
              SaveStatus = Enumerations.SaveStatus.UpdateCheck
            };

            defaultCaptureLabelValues.Add(captureLabelValue);
          }
        }
      }

      return defaultCaptureLabelValues;
    }
    #endregion

    /// <summary> 
    /// Copy the selected segment UUIDs to the system clipboard 
    /// </summary>
    public static void CopyUuids()
    {
      // get selected segments
      var entityIds = Model.SelectedSessionModel.SelectedCaptureLabelValues
        .Where(c => c.Uuid != null && c.Uuid != Guid.Empty)
        .Select(c => $"\"{c.Uuid}\"").ToList();
      // Ids are quoted and separated by commas, for example "a", "b". With no ids the clipboard is
      // set to an empty string.
      var input = String.Join(", ", entityIds.ToArray()).Trim();

      // copy selected uuids to clipboard
      Clipboard.SetText(input);
    }


    /// <summary>
    /// Sets the zoom extent to default visible range
    /// </summary>
    /// <param name="parentSurface">the SciChartSurface</param>
    public static void ZoomOut(SciChart.Charting.Visuals.ISciChartSurface parentSurface)
    {
      // Clearing this means the next zoom to a segment is not treated as a repeat of the last one.
      Model.LastZoomSegmentModel = null;
      // The zoom animation runs for 500 ms.
      parentSurface.AnimateZoomExtents(new TimeSpan(0, 0, 0, 0, 500));
    }

    #region Label Settings

    /// <summary>
    /// Loads label settings from the database for the model, which are stored per project. 
    /// These settings do not get restored when a new project is reloaded, since changes 
    /// to these settings are tracked per project.
    /// </summary>
    public static void LoadLabelSettings()
    {
      var projectSettings = ProjectExplorerSupport.Model.CurrentProject.Settings;
      Model.DefaultSegmentLength = projectSettings.DefaultSegmentLength;
      Model.SegmentMoveIncrement = projectSettings.SegmentMoveIncrement;
      Model.ShowPacketLoss = projectSettings.ShowPacketLoss;
      Model.SegmentLabelTransparency = projectSettings.SegmentLabelTransparency;
      Model.StepForwardLengthAudio = projectSettings.StepForwardLengthAudio;
      Model.StepForwardLengthVideo = projectSettings.StepForwardLengthVideo;
      Model.StepForwardLengthTrim = projectSettings.StepForwardLengthTrim;

      // If the last primary session no longer exists, the earliest-created session that is not the
      // saved secondary is used, so the two panes start on different sessions.
      var selectedLabelSession = SessionSupport.Model.ProjectSessions.FirstOrDefault(s => s.LocalId == projectSettings.LastLabelModeSessionId);
      if (selectedLabelSession == null)
      {
        Model.SelectedPrimarySession = SessionSupport.Model.ProjectSessions.OrderBy(p => p.CreatedAt).FirstOrDefault(p => p.LocalId != projectSettings.LastSecondarySessionId);
      }
      else
      {
        Model.SelectedPrimarySession = selectedLabelSession;
      }

      // A secondary session is restored only when it differs from the primary, so one session is
      // never shown in both panes.
      if (projectSettings.LastSecondarySessionId != projectSettings.LastLabelModeSessionId)
      {
        var selectedSecondarySession = SessionSupport.Model.ProjectSessions.FirstOrDefault(s => s.LocalId == projectSettings.LastSecondarySessionId);
        Model.SelectedSecondarySession = selectedSecondarySession;
      }
    }
    #endregion

    /// <summary>
    /// Discards all the changes that have been made and reloads the database
    /// </summary>
    public static async Task DiscardAllChanges()
    {
      // With nothing unsaved, no prompt is shown.
      if (!Model.CaptureNeedSaving)
      {
        return;
      }

      string messagePrompt = "Are you sure you want to discard all changes?";
      var messageToDisplay = messagePrompt;
      // Only Yes discards. No and Cancel both leave the edits unchanged.
      var result = MessageBox.Show(messageToDisplay, "Discard Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
      if (result == MessageBoxResult.Yes)
      {
        var captureFileInfo = Model.CurrentFileInfo;
        if (captureFileInfo != null)
        {
          // This reload syncs with the datafile. If it fails, the capture is closed rather than
          // kept in a partly reloaded state.
          var loadResult = await LoadCaptureValuesDialog();
          if (loadResult)
          {
            Model.UpdateSessionCaptureLabelValues();
            Model.CaptureNeedSaving = false;
          }
          else
          {
            // don't allow this to happen, close the capture without saving
            MainWindowSupport.CloseCapture();
          }
        }
      }
    }

    /// <summary>
    /// Check if user has rights to edit segments or metadata, also displays an error message if the
    /// project has unsaved changes.
    /// </summary>
    /// <param name="featureName">gets displayed in the error message</param>
    /// <param name="isLoginRequired">whether or not the user must be logged in in order to make changes</param>
    /// <returns></returns>
    public static async Task<bool> CanMakeChanges(string featureName, bool isLoginRequired = true)
    {
      // check of the user has the correct status
      var hasAccess = CheckUserStatus(featureName, isLoginRequired);
      if (!hasAccess)
      {
        return false;
      }

      // check if the project has unsaved changes or it is currently recording
      var isReady = await IsReloadProjectReady(featureName);
      if (!isReady)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Removes objects from both current sessions primary/secondary
    /// </summary>
    /// <param name="session">the session being opened. If the session is primary, it will display the primary tab, otherwise, it will display the secondary tab</param>
    public static void RemoveSessionModelObjects(Session session)
    {
      var model = Model;

      // remove file from graph:
      // update link between label explorer and graph
      if (session.IsPrimary)
      {
        // this is complicated, because you need to make sure the knowledge pack model is disposed before the model is recreated, which could happen right away in the model results window
        CaptureDataSupport.DisconnectFromKnowledgePack();
        ModelPrimarySession.RemoveSessionModelObjects();

        // need to do this to clear out the selected tab in the control and avoid duplicate or missing data:
        model.SelectedPrimarySession = null;

        ProjectExplorerSupport.RefreshProjectExplorerSegmentTotals(ModelPrimarySession, null);
      }

      // This is a separate check, not an else, so a session flagged both primary and secondary is
      // cleared from both panes.
      if (session.IsSecondary)
      {
        ModelSecondarySession.RemoveSessionModelObjects();
        model.SelectedSecondarySession = null;

        ProjectExplorerSupport.RefreshProjectExplorerSegmentTotals(ModelSecondarySession, null);
      }

      // Segments are removed by session id for every capture loaded in this list.
      model.CaptureLabelValueList.RemoveAll(x => x.Session.LocalId == session.LocalId);

      return;
    }

    /// <summary>
    /// Change the secondary session in label mode
    /// </summary>
    public static async Task ChangeSecondarySession(bool showTotalSegments)
    {
      var checkResult = await LabelExplorerSupport.CheckForChanges();
      if (!checkResult)
      {
        return;
      }

      var session = Model.SelectedSecondarySession;

      // create a select custom session window child window
      var parentWindow = MainWindowSupport.CurrentWindow;
      await ChildWindowManager.ShowChildWindowAsync(parentWindow, new SelectSessionWindow(session, WindowOrigin.SecondarySession, showTotalSegments), ChildWindowManager.OverlayFillBehavior.FullWindow);
    }

    /// <summary>
    /// Change the primary session in label mode
    /// </summary>
    public static async Task ChangePrimarySession(bool showTotalSegments, WindowOrigin windowOrigin = WindowOrigin.Graph)
    {
      var checkResult = await LabelExplorerSupport.CheckForChanges();
      if (!checkResult)
      {
        return;
      }

      var session = Model.SelectedPrimarySession;
      
      // create a select custom session window child window
      var parentWindow = MainWindowSupport.CurrentWindow;
      await ChildWindowManager.ShowChildWindowAsync(parentWindow,
        new SelectSessionWindow(session, windowOrigin, showTotalSegments), ChildWindowManager.OverlayFillBehavior.FullWindow);
    }

    #region Shared Methods

    /// <summary>
    /// Removes label from segment filter
    /// </summary>
    /// <param name="label">Label to remove filter for</param>
    public static void RemoveSegmentFilter(Label label)
    {
      ModelPrimarySession.RemoveSegmentFilter(label);
      ModelSecondarySession.RemoveSegmentFilter(label);
    }

    /// <summary>
    /// Removes label value from segment filter
    /// </summary>
    /// <param name="labelValue">Label value to remove filter for</param>
    public static void RemoveSegmentFilter(LabelValue labelValue)
    {
      ModelPrimarySession.RemoveSegmentFilter(labelValue);
      ModelSecondarySession.RemoveSegmentFilter(labelValue);
    }

    /// <summary>
    /// Reload segment filters onto last selected label
    /// </summary>
    /// <param name="labels">List of labels to load filters</param>
    public static void LoadFilters(List<Label> labels)
    {
      ModelPrimarySession.LoadSegmentFilters(labels);
      ModelSecondarySession.LoadSegmentFilters(labels);
    }

    /// <summary>
    /// Refreshes segment filter
    /// </summary>
    /// <param name="labelValue">Label value to use in refresh</param>
    public static void RefreshFilter(LabelValue labelValue)
    {
      ModelPrimarySession.RefreshSegmentFilter(labelValue);
      ModelSecondarySession.RefreshSegmentFilter(labelValue);
    }

    /// <summary>
    /// Updates the label/metadata value bindings for each control
    /// </summary>
    public static void RefreshLabelBinding()
    {
      ModelPrimarySession.RefreshLabelBinding();
      ModelSecondarySession.RefreshLabelBinding();
    }


    /// <summary>
    /// Updates the label/metadata transparency for each control
    /// </summary>
    public static void UpdateTransparency()
    {
      ModelPrimarySession.UpdateTransparency();
      ModelSecondarySession.UpdateTransparency();
    }

    /// <summary>
    /// Loads sort order for each scrolling list
    /// </summary>
    public static void RefreshSegmentSortDescriptions()
    {
      ModelPrimarySession.RefreshSegmentSortDescriptions();
      ModelSecondarySession.RefreshSegmentSortDescriptions();
    }

    /// <summary>
    ///  Fixes Group Column binding for each scrolling list.
    /// </summary>
    public static void RefreshGroupColumnBinding()
    {
      ModelPrimarySession.RefreshGroupColumn();
      ModelSecondarySession.RefreshGroupColumn();
    }

    #endregion

    #region Secondary Session

    /// <summary>
    /// Adds secondary session to the graph tracks
    /// </summary>
    public static void AddSecondarySessionTrack()
    {
      if (!Model.IsCaptureOpen) 
        return;
      // track model
      var trackModel = new GraphTrackModel(TrackType.Secondary, GraphSupport.Model.SampleRate);
      trackModel.AddSegmentSource();

      // add to the top
      GraphSupport.AddTimeSeriesTrack(0, trackModel);
      Model.RefreshSecondarySessionBindings();
    }

    /// <summary>
    /// If the user ran a model, prompt the user to create a new session. If
    /// the session was created, the user can consider that a backup of the model
    /// results and then modify.
    /// </summary>
    /// <returns>if the create session prompt was canceled or not</returns>
    public static bool CheckCreateSessionPrompt()
    {
      // When no prompt is needed, or the user declines, the caller goes ahead. Only a failed
      // session creation returns false.
      if (!Model.NeedsCreateSessionPrompt)
      {
        return true;
      }

      var result = LogManager.InfoDialogResponse("Create Session", "Do you want to create a new session for your model results?");
      if (!result)
      {
        return true;
      }

      var isSessionCreated = CreateModelResultsSession();
      if (!isSessionCreated)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Creates a new custom session to store a model's results. We do this because the
    /// user could want to modify these results, and we don't want to modify the context
    /// of the original session.
    /// </summary>
    /// <returns>whether or not the model results session was created</returns>
    public static bool CreateModelResultsSession()
    {
      // the frustrating part here is that this is duplicate logic from AddSessionWindow
      var sessionNames = SessionSupport.Model.ProjectSessions.Select(s => s.Name).ToList();

      // The name is made unique among project sessions using parentheses, so a second "Model
      // Results" gets a suffix.
      var sessionName = ObjectHelper.FindUniqueName("Model Results", sessionNames, UniqueNameType.Parentheses);
      var session = new Session
      {
        Name = sessionName,
        Custom = true
      };

      var dataAccessResult = session.Add();
      if (dataAccessResult.Success)
      {
        LogManager.SuccessToast($"'{sessionName}' created");
      }
      else
      {
        LogManager.ErrorDialog("Error", $"Error creating session: {dataAccessResult.ErrorMessage}");
        return false;
      }

      // The session is added to the project list and selected only after the database add
      // succeeds.
      SessionSupport.Model.ProjectSessions.Add(session);
      Model.SelectedSecondarySession = session;
      Model.FocusSessionModel(ModelSecondarySession);
      return true;
    }

    /// <summary>
    /// Closes the currently selected secondary session, reloading the primary session label explorer
    /// and starting graph mode.
    /// </summary>
    /// <param name="session"></param>
    public static void CloseSecondarySession(Session session)
    {
      // remove tracks
      GraphSupport.RemoveSecondarySessionTrack(session);

      // remove columns
      ProjectExplorerSupport.RemoveSessionColumns(session);

      // unselect session
      session.Unselect();

      // default back to primary session
      Model.FocusSessionModel(ModelPrimarySession);
    }

    #endregion
    #region Session

    /// <summary>
    /// Loads add session screen
    /// </summary>
    /// <param name="isSecondarySession">whether or not to start on the secondary session</param>
    public static async Task OpenCreateSessionScreen(bool isSecondarySession)
    {
      var isLoginRequired = true;
      var hasPermission = await LabelExplorerSupport.CanMakeChanges("add a new session", isLoginRequired);
      if (!hasPermission)
      {
        return;
      }

      // create and open add session screen
      var parentWindow = MainWindowSupport.CurrentWindow;
      await ChildWindowManager.ShowChildWindowAsync(parentWindow, new Views.Session.AddSessionWindow(isSecondarySession), ChildWindowManager.OverlayFillBehavior.FullWindow);
    }

    #endregion

    #region LabelExplorer DataAccess
    /// <summary>
    /// Shows the load progress dialog
    /// </summary>
    public static async Task<bool> LoadCaptureValuesDialog()
    {
      var capture = Model.CurrentFileInfo;
      if (capture == null)
      {
        return true;
      }

      // The token source is disposed when the block ends but is not passed to anything.
      using (new System.Threading.CancellationTokenSource())
      {
        var controller = await ObjectHelper.LoadProgressDialogController("Please Wait", "Loading file information...");
        controller.SetCancelable(false);
        try
        {
          var isSuccessful = await Task.Run(() =>
          {
            return LoadCaptureValues(capture);
          });
          return isSuccessful;
        }
        finally
        {
          await controller.CloseAsync();
        }
      }
    }

    /// <summary>
    /// Reloads the capture label values and capture metadata values and displays them in the graph and
    /// label explorer screen
    /// </summary>
    public static bool LoadCaptureValues(Capture captureFileInfo)
    {
      // nothing to load
      if (captureFileInfo == null)
      {
        // A null capture counts as success because there is nothing to load.
        return true;
      }

      try
      {
        // check for any folder changes that need to be resynced
        DatabaseSupport.SyncCaptureLabelValues(captureFileInfo);

        // reload CaptureLabelValues from the datafile into the DataStudio columns
        ObjectHelper.ThreadInvoke(() => { Model.LoadCaptureLabelValues(captureFileInfo); });
        ProjectExplorerSupport.LogElapsedTime("load_segments", "Load Segments");

        // check for any metadata changes that need to be resynced
        DatabaseSupport.SyncCaptureMetadataValues(captureFileInfo);

        // reload CaptureMetadataValues for the selected file from the datafile
        ObjectHelper.ThreadInvoke(() => { Model.LoadCaptureMetadataValues(captureFileInfo); });
        ProjectExplorerSupport.LogElapsedTime("load_metadata", "Load Metadata");

        // now that sync and updates are done, calculate segment totals again for label explorer
        var selectedSession = Model.SelectedPrimarySession;
        // Totals are computed last, after both sync and reload, so they include any rows the sync
        // added.
        ProjectExplorerSupport.LoadSegmentTotals(selectedSession, captureFileInfo);
        return true;
      }
      catch (SyncException e)
      {
        // capture specific errors
        if (e.DataAccessResult != null)
        {
          e.DataAccessResult.PrintErrorToast(e.Message ?? "");
          LogManager.ServerLog($"Sync Capture Exception: {e.DataAccessResult.ErrorMessage}", e);
        }
        else
        {
          LogManager.ErrorToast(e.Message ?? "");
          LogManager.ServerLog($"Sync Capture Exception", e);
        }

        return false;
      }
      catch (Exception e)
      {
        // general error
        LogManager.ErrorToast("Could not sync capture. Try syncing your project by clicking Refresh Files in the Project Explorer");
        LogManager.ServerLog("Load Capture Exception", e);
        return false;
      }
    }

    /// <summary>
    /// Load capture values without sync. Used to reload after doing some sync operations in the background
    /// </summary>
    public static bool LoadCaptureValuesNoSync(Capture captureFileInfo)
    {
      // nothing to load
      if (captureFileInfo == null)
      {
        return true;
      }

      try
      {
        // no-sync
        // reload CaptureLabelValues from the datafile into the DataStudio columns
        Model.LoadCaptureLabelValues(captureFileInfo);

        // now that sync and updates are done, calculate segment totals again for label explorer
        foreach (var session in SessionSupport.Model.ProjectSessions)
        {
          // Every project session is updated, not just the selected ones, so their segment lists
          // match the reloaded values.
          session.UpdateSessionCaptureLabelValues(captureFileInfo, Model.CaptureLabelValueList);
        }

        // reload CaptureMetadataValues for the selected file from the datafile
        Model.LoadCaptureMetadataValues(captureFileInfo);
        return true;
      }
      catch (Exception)
      {
        // general error
        LogManager.ErrorToast("Could not load capture information. Try syncing your project by clicking Refresh Files in the Project Explorer");
        return false;
      }
    }
    #endregion

    /// <summary>
    /// Unselect primary session from primary session selection team
    /// </summary>
    public static async Task UnselectPrimarySession()
    {
      var checkResult = await LabelExplorerSupport.CheckForChanges();
      if (!checkResult)
      {
        return;
      }
      Model.SelectedPrimarySession = null;
    }

    /// <summary>
    /// Unselect secondary session from secondary session selection team
    /// </summary>
    public static async Task UnselectSecondarySession()
    {
      var checkResult = await LabelExplorerSupport.CheckForChanges();
      if (!checkResult)
      {
        return;
      }
      Model.SelectedSecondarySession = null;
      // The confusion matrix is recalculated because it compares against the secondary session,
      // which has just been cleared.
      ConfusionMatrixSupport.Model.StartConfusionMatrixThread();
    }

    /// <summary>
    /// Gets the currently selected tab's SegmentExplorerModel
    /// </summary>
    /// <returns>the SegmentExplorerModel of the currently selected tab</returns>
    public static SegmentExplorerModel GetSelectedTabSegmentExplorerModel()
    {
      // The primary model is the default whenever the secondary tab is not selected.
      return Model.IsSecondarySessionTabSelected ? ModelSecondarySession : ModelPrimarySession;
    }

    /// <summary>
    /// Gets the SegmentExplorerModel from the session passed
    /// </summary>
    /// <param name="session">the session passed</param>
    /// <returns>the SegmentExplorerModel from the session passed</returns>
    public static SegmentExplorerModel GetSegmentExplorerModelFromSession(Session session)
    {
      return session.IsSecondary ? ModelSecondarySession : ModelPrimarySession;
    }

    /// <summary>
    /// Gets if the SegmentExplorerModel passed is secondary
    /// </summary>
    /// <param name="model">the SegmentExplorerModel to check</param>
    /// <returns>if the SegmentExplorerModel passed is secondary</returns>
    public static bool GetIsSecondarySessionModel(SegmentExplorerModel model)
    {
      // Compares references, so only the static secondary instance matches.
      return ModelSecondarySession == model;
    }
  }
}

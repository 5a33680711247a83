/*
 * Saves segment edits whose state lives in the static Model. Initialize loads a session's segments
 * into Model. MakeChanges, called on confirmation, reruns the business rules, collects the deleted
 * segments and those marked UpdateCheck, and hands them to UpdateCaptureLabelValues. That method
 * applies deletions, then updates, then additions to the current project on a worker thread behind
 * a progress dialog. On success it refreshes the segment totals and the open file, and, when a
 * cloud project is connected, the modified captures.
 */
using DataStudio.BusinessAccess;
using DataStudio.Models.LabelExplorer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DataStudio.Support
{
	public static class EditSegmentSupport
	{
		public static readonly CaptureLabelValueResultModel Model = new CaptureLabelValueResultModel();

		public static void Initialize(Session session, List<CaptureLabelValue> captureLabelValueResults)
		{
			Model.IsEditResult = true;
			Model.SelectedSession = session;
			// ClassificationName is seeded from each segment's current Value before the list is
			// placed in Model.
			foreach (CaptureLabelValue captureLabelValue in captureLabelValueResults)
			{
				captureLabelValue.ClassificationName = captureLabelValue.Value;
			}
			Model.CaptureLabelValueResults = captureLabelValueResults;
		}

		public static async Task<bool> UpdateCaptureLabelValues(List<CaptureLabelValue> captureLabelValuesToDelete, List<CaptureLabelValue> captureLabelValuesToUpdate, Session session)
		{
			Common.Utilities.CustomDialogController controller = await Common.Utilities.ObjectHelper.LoadProgressDialogController("Please Wait", "Saving segments...");
			// The progress dialog cannot be cancelled, so the batches run until they finish or
			// fail.
			controller.SetCancelable(false);
			try
			{
				// A false return from any step skips the remaining steps; batches already applied
				// are not undone here.
				bool success = await Task.Run(() =>
				{
					if (captureLabelValuesToDelete.Count > 0)
					{
						// Sorting by file name, then start sample, only orders the log lines; the
						// delete batch receives the unsorted list.
						var captureLabelValuesToDeleteOrdered = captureLabelValuesToDelete.OrderBy(r => r.Capture.NameWithExtension).ThenBy(c => c.CaptureSampleSequenceStart);
						foreach (CaptureLabelValue captureLabelValue in captureLabelValuesToDeleteOrdered)
						{
							LogManager.Info($"Deleting Segment - File: '{ captureLabelValue.Capture.NameWithExtension}', Label: '{ captureLabelValue.LabelValue?.Value}', Location: '{ captureLabelValue.CaptureSampleSequenceStart.ToString("N0")}'");
						}

						var result = ProjectExplorerSupport.Model.CurrentProject.RemoveCaptureLabelValuesBatch(captureLabelValuesToDelete, 0);
						if (!result.Success)
						{
							result.PrintErrorToast("Could not delete segments");
							return false;
						}
					}
					if (captureLabelValuesToUpdate.Count > 0)
					{
						// Segments with a LocalId go to the update batch and those without one go
						// to the add batch below, each sorted by file, then start sample.
						List<CaptureLabelValue> captureLabelValueUpdateResults = captureLabelValuesToUpdate.Where(c => c.LocalId.HasValue).OrderBy(r => r.Capture.NameWithExtension).ThenBy(c => c.CaptureSampleSequenceStart).ToList();
						if (captureLabelValueUpdateResults.Count > 0)
						{
							foreach (CaptureLabelValue captureLabelValue in captureLabelValueUpdateResults)
							{
								LogManager.Info($"Updating Segment - File: '{ captureLabelValue.Capture.NameWithExtension}', Label: '{captureLabelValue.LabelValue.Value}', Location: '{ captureLabelValue.CaptureSampleSequenceStart.ToString("N0")}'");
							}
							var result = ProjectExplorerSupport.Model.CurrentProject.UpdateCaptureLabelValuesBatch(captureLabelValueUpdateResults, session, true);
							if (!result.Success)
							{
								result.PrintErrorToast("Could not update segments");
								return false;
							}
						}
						var captureLabelValueAddResults = captureLabelValuesToUpdate.Where(c => !c.LocalId.HasValue).OrderBy(r => r.Capture.NameWithExtension).ThenBy(c => c.CaptureSampleSequenceStart).ToList();
						if (captureLabelValueAddResults.Count > 0)
						{
							foreach (CaptureLabelValue captureLabelValue in captureLabelValueAddResults)
							{
								LogManager.Info($"Adding Segment - File: '{ captureLabelValue.Capture.NameWithExtension}', Label: '{captureLabelValue.LabelValue.Value}', Location: '{ captureLabelValue.CaptureSampleSequenceStart.ToString("N0")}'");
							}
							var result = ProjectExplorerSupport.Model.CurrentProject.AddCaptureLabelValuesBatch(captureLabelValueAddResults, session, true);
							if (!result.Success)
							{
								result.PrintErrorToast("Could not add segments");
								return false;
							}
						}
					}
					return true;
				});
				if (success)
				{
					ProjectExplorerSupport.LoadSegmentTotals(session, null);
					// The count covers both input lists, so 2 deletions plus 3 edits or additions
					// report "5 segments saved".
					string count = (captureLabelValuesToDelete.Count + captureLabelValuesToUpdate.Count).ToString("N0");
					LogManager.SuccessToast($"{count} segments saved");
					ProjectExplorerSupport.RefreshCurrentFile(ProjectExplorerSupport.Model.SelectedCaptureFiles);
					if (MainWindowSupport.Model.ConnectModel.IsCloudProjectConnected)
					{
						List<Capture> captures = new List<Capture>();
						captures.AddRange(captureLabelValuesToDelete.Select(c=> c.Capture));
						captures.AddRange(captureLabelValuesToUpdate.Select(c => c.Capture));
						// Each capture is sent once, and captures that are only local are left
						// out of the cloud refresh.
						captures = captures.Distinct().Where(c => c.ServerState != Common.Utilities.Enumerations.ServerState.LocalOnly).ToList();
						MainWindowSupport.Model.ConnectModel.RefreshLastModified(captures);
					}
				}
				return success;
			}
			catch (Exception ex)
			{
				// Any exception logs only its message and yields false; the finally block still
				// closes the progress dialog.
				LogManager.Error(ex.Message);
				return false;
			}
			finally
			{
				await controller.CloseAsync();
			}
		}

		public static async Task<bool> MakeChanges()
		{
			// Run the business rules again just to ensure the user didn't make a mistake before they 
			// clicked OK
			bool isValid = Model.RunBusinessRules(true);
			if (!isValid)
			{
				return false;
			}
			List<CaptureLabelValue> captureLabelValuesToDelete = Model.CaptureLabelValuesToDelete;
			// Deletions come from the Model's own list, while edits and additions are the results
			// flagged UpdateCheck; UpdateCaptureLabelValues splits those by LocalId.
			List<CaptureLabelValue> captureLabelValuesToUpdate = Model.CaptureLabelValueResults.Where(r => r.SaveStatus == Common.Utilities.Enumerations.SaveStatus.UpdateCheck).ToList();
			Session selectedSession = Model.SelectedSession;
			bool updateResult = await UpdateCaptureLabelValues(captureLabelValuesToDelete, captureLabelValuesToUpdate, selectedSession);
			if (!updateResult)
			{
				// The details were already logged or toasted by UpdateCaptureLabelValues, so only
				// a short message is stored in Model.
				Model.TextError = "Could not save segments. See event log for details";
				return false;
			}
			else
			{
				return true;
			}
		}
	}
}

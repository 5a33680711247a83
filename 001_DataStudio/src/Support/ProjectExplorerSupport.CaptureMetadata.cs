/*
 * Builds, for each capture, a list pairing each metadata label with the label value stored for
 * that capture, or null when none is stored. Stored values marked for deletion are dropped, then
 * joined to captures, grouped per capture, and resolved against the project properties model's
 * labels and label values. A separate check reloads the explorer column bindings when a changed
 * label is the current grouping label.
 */
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.Local;
using DataStudio.Models.ProjectExplorer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DataStudio.Support {
	public static partial class ProjectExplorerSupport {
		public static void LoadCaptureMetadataValues(ObservableCollection<Capture> captures) {
			var currentTime = DateTime.Now;
			var captureMetadataValueEntities = DatabaseSupport.GetCaptureMetadataValueEntities()
				.Where(c => c.LocalStatus != Common.Utilities.Enumerations.LocalStatus.ToBeDeleted);
			// Left outer join keeps captures with no stored values; they come through once with a
			// null value, which is why later keys use ?.
			var capturesToCaptureMetadataValuesOuterJoin = from capture in captures
														   join captureMetadataValue in captureMetadataValueEntities on capture.LocalId equals captureMetadataValue.Capture into joined
														   from c in joined.DefaultIfEmpty()
														   select new {
															   capture = capture,
															   captureMetadataValue = c,
														   };
			var labels = MainWindowSupport.Model.ProjectPropertiesModel.MetadataLabels;
			var labelValues = MainWindowSupport.Model.ProjectPropertiesModel.LabelValues.Where(l => l.Label.IsMetadata);
			// Groups by the capture object, so each capture yields exactly one group even when it
			// has several values.
			var grouped = from c in capturesToCaptureMetadataValuesOuterJoin
						  group c by c.capture;
			foreach (var capture in grouped) {
				var captureMetadataValues = capture.Select(c => c.captureMetadataValue);
				// Starting from the labels makes each metadata label appear at least once; a label
				// with no matching value gets a null value.
				var captureMetadataValuesToLabelValuesOuterJoin = from label in labels
															  join cmv in captureMetadataValues on label.LocalId equals cmv?.Label into joined
															  from c in joined.DefaultIfEmpty()
															  select new {
																	label = label,
																  captureMetadataValue = c,
															  };
				var labelsToLabelValuesOuterJoin = from a in captureMetadataValuesToLabelValuesOuterJoin
												   join labelValue in labelValues on a.captureMetadataValue?.LabelValue equals labelValue.LocalId into lv
												   from b in lv.DefaultIfEmpty()
												   select new {
													   label = a.label,
													   labelValue = b,
												   };
				var fileMetadataList = new List<CaptureFileMetadata>();
				foreach (var l in labelsToLabelValuesOuterJoin) {
					var fileMetadata = new CaptureFileMetadata {
						Label = l.label,
						LabelValue = l.labelValue,
					};
					fileMetadataList.Add(fileMetadata);
				}
				// Replaces the capture's whole metadata list rather than merging into it.
				capture.Key.FileMetadata = fileMetadataList;
			}
			ProjectSelectSupport.LogElapsedTime(currentTime, "load_metadata_columns", "Load Metadata Columns");
		}

		public static void CheckGroupUpdate(Label label) {
			// When no grouping label is selected, the null-safe id is null and nothing reloads.
			if (label.LocalId == MainWindowSupport.Model.ProjectPropertiesModel.SelectedGrouplabel?.LocalId) {
				ReloadProjectExplorerColumnBindings();
			}
		}
	}
}

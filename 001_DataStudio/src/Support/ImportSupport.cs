/*
 * Static helpers drive the file import workflow, sharing state through the static ImportModel and
 * saving to ProjectExplorerSupport.Model.CurrentProject. For raw sensor files, SelectFiles checks
 * the subscription and recording state and opens a file dialog. LoadRawSensorFiles then filters
 * the chosen paths by extension, LoadImportFileList stores them on the model, and either the
 * column select window or the import window is shown. For DAI files, ParseDaiFile reads a JSON
 * list of ImportFile entries, normalizes each name and path, validates names, extensions and video
 * paths, then checks duplicates, metadata and segments. Column mappings are rebuilt from the
 * schema mappings, checked by the validation methods, and persisted by the save methods, which
 * report failures with a toast.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Models.Import;
using DataStudio.Models.Import.QlsmParser;
using DataStudio.Properties;
using DataStudio.Views.Import;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Win32;
using Newtonsoft.Json;
using WavValidator;

namespace DataStudio.Support
{
	public partial class ImportSupport
    {
	    #region General Functions

	    /// <summary>
	    /// Copies saved settings into the shared ImportModel. A null argument becomes a fresh
	    /// ImportSettings, so the index column and skip lines take that object's values. Column
	    /// settings are replaced only when non-null, so a missing list leaves ImportModel's current
	    /// list in place.
	    /// </summary>
	    public static void LoadImportConfiguration(ImportSettings importSettings)
	    {
		    if (importSettings == null)
		    {
			    importSettings = new ImportSettings();
		    }

		    if(importSettings.ColumnSettings != null)
            { 
                ImportModel.ProjectImportColumnSettings = importSettings.ColumnSettings;
            }

		    ImportModel.IndexColumnSetting = importSettings.IndexColumnSetting;

		    ImportModel.SkipLines = importSettings.SkipLines;
	    }

	    /// <summary>
	    /// Clears ProjectImportColumnSettings and rebuilds it from ProjectSchemaMappings. Mappings
	    /// with no SelectedColumn are skipped, so the list holds only chosen columns. Each entry
	    /// records the file column's index and header and the schema column it feeds.
	    /// SaveImportSettings calls this before persisting.
	    /// </summary>
	    public static void RefreshImportColumns()
	    {
		    ImportModel.ProjectImportColumnSettings.Clear();

		    foreach (var mapping in ImportModel.ProjectSchemaMappings)
		    {
			    if (mapping.SelectedColumn != null)
			    {
				    ImportModel.ProjectImportColumnSettings.Add(new ImportColumnSetting()
				    {
					    ColumnIndex = mapping.SelectedColumn.ColumnIndex,
					    ColumnHeader = mapping.SelectedColumn.ColumnName,
					    MappedColumnHeader = mapping.SchemaColumnName,
				    });
			    }
		    }
        }

	    /// <summary>
	    /// Reports a difference when the two header sets differ in either direction, or when any
	    /// setting maps a header to a different schema name. Set difference ignores order and
	    /// repeats. Example: current [a, b] against settings [a] leaves b unmatched, so the result
	    /// is true. Settings [a→x] against current [a] also return true, because a is not x.
	    /// </summary>
	    public static bool CheckForColumnDifferences(List<string> currentColumns, List<ImportColumnSetting> importColumnSettings)
	    {
		    var result = false;

		    var importedColumns = importColumnSettings.Select(c => c.ColumnHeader).ToList();

		    // Make sure all columns are the exact same
		    if (importedColumns.Except(currentColumns).Count() > 0 || currentColumns.Except(importedColumns).Count() > 0)
		    {
			    result = true;
		    }

		    // Also check to make sure all column header match column names exactly
		    if (importColumnSettings.Any(c => !c.ColumnHeader.Equals(c.MappedColumnHeader)))
		    {
			    result = true;
		    }

		    return result;
		}

	    /// <summary>
	    /// Columns are paired with headers by position, so columnHeaders needs at least as many
	    /// entries as firstRowData. An empty row passes. Each value that does not parse as float
	    /// adds a piece like "'name', " to the list that is logged before returning false.
	    /// </summary>
	    public static bool ValidateSensorData(string fileName, List<string> columnHeaders, List<string> firstRowData)
	    {
		    const string separator = ",";
            var invalidColumnValues = "";

		    for (var i = 0; i < firstRowData.Count; i++)
		    {
			    var result = float.TryParse(firstRowData[i], out var data);

			    // Keep track of invalid columns
			    if (!result)
			    {
				    invalidColumnValues += "'" + columnHeaders[i] + "'" + separator + " ";
			    }
            }

		    if (!string.IsNullOrEmpty(invalidColumnValues))
		    {
			    LogManager.Error(Resources.LogTagImport + " '" + fileName + "' could not be imported");
			    // LastIndexOf finds the comma after the last name, Remove drops it and Trim drops
			    // the trailing space, so "'a', 'b', " is logged as "'a', 'b'".
			    LogManager.Error(Resources.LogTagImport + " Columns must be numeric: " + invalidColumnValues.Remove(invalidColumnValues.LastIndexOf(separator), 1).Trim());
			    return false;
            }

		    return true;
	    }

		/// <summary>
		/// Checks each saved column setting against the current header row and logs every miss
		/// before returning false. With unique headers, a header only has to appear somewhere, so
		/// columns may move and extra columns are allowed. Otherwise the header must sit at its
		/// saved ColumnIndex. Example: a saved (3) "x" against a three-column row is out of range
		/// and is reported as "'(3) x'".
		/// </summary>
		public static bool ValidateColumnHeaders(string fileName, List<string> currentColumns, List<ImportColumnSetting> importColumnSettings, bool areColumnHeadersUnique)
		{
			const string separator = ",";
			var missingColumnHeaders = "";

			foreach (var e in importColumnSettings)
			{
				// If columns are unique make sure to account for extra/less columns
				if(areColumnHeadersUnique)
				{
					if (currentColumns.IndexOf(e.ColumnHeader) < 0)
					{
						missingColumnHeaders += "'" + e.ColumnHeader + "'" + separator + " ";
                    }
				}
				// If columns are not unique, check the column index specified 
				else
				{
					// The Count test runs first so the indexer is never asked for a position past
					// the end of the list.
					if (currentColumns.Count <= e.ColumnIndex || !currentColumns[e.ColumnIndex].Equals(e.ColumnHeader))
					{
						missingColumnHeaders += $"'({e.ColumnIndex}) {e.ColumnHeader}'{separator} ";
                    }
				}
            }

			if (!string.IsNullOrEmpty(missingColumnHeaders))
			{
				LogManager.Error(Resources.LogTagImport + " '" + fileName + "' could not be imported");
				LogManager.Error(Resources.LogTagImport + " Column headers not found (" + missingColumnHeaders.Remove(missingColumnHeaders.LastIndexOf(separator), 1).Trim() + ")");
				return false;
			}

			return true;
		}

	    /// <summary>
	    /// Checks the shared model before an import and writes error texts onto it for the view.
	    /// Every check runs, so several errors can be set at once. Mapping checks apply only when
	    /// column settings exist or are pending and the file is not audio; each unmapped schema
	    /// entry gets its own error. An index column is required only when UseIndexColumn is set.
	    /// At least one file must be queued to add or update.
	    /// </summary>
	    public static bool RunValidationRules()
	    {
		    var validConfiguration = true;

		    if (ImportModel.ProjectImportColumnSettings.Count > 0 || ImportModel.ColumnsNeedSaving)
		    {
			    if (!ImportModel.IsAudioFile)
			    {
				    foreach (var mapping in ImportModel.ProjectSchemaMappings)
				    {
					    if (mapping.SelectedColumn == null)
					    {
						    mapping.ErrorText = "Column not selected";
						    validConfiguration = false;
					    }
				    }

				    if (!validConfiguration)
				    {
					    // Switches to tab 2 (Project Schema) so the unmapped columns are in view.
					    ImportModel.SelectedTabIndex = 2;
				    }
			    }
            }

		    if (ImportModel.UseIndexColumn)
		    {
			    if (ImportModel.SelectedIndexColumn == null)
			    {
				    ImportModel.IndexColumnErrorText = "Index column not selected";
				    validConfiguration = false;
			    }
		    }

		    if (ImportModel.FilesToBeAdded.Count == 0 && ImportModel.FilesToBeUpdated.Count == 0)
		    {
			    ImportModel.ImportErrorText = "No files to import";
			    validConfiguration = false;
		    }

		    return validConfiguration;
	    }

	    /// <summary>
	    /// Saves the column settings sorted by ColumnIndex, creating ImportSettings first if the
	    /// project has none. Unlike SaveImportSettings, it returns nothing and leaves
	    /// ColumnsNeedSaving untouched.
	    /// </summary>
	    public static void SaveImportColumnSettings()
	    {
			if(ProjectExplorerSupport.Model.CurrentProject.ImportSettings == null)
			{
				ProjectExplorerSupport.Model.CurrentProject.ImportSettings = new ImportSettings();
			}

		    ProjectExplorerSupport.Model.CurrentProject.ImportSettings.ColumnSettings = ImportModel.ProjectImportColumnSettings.OrderBy(s => s.ColumnIndex).ToList();

		    var results = ProjectExplorerSupport.Model.CurrentProject.UpdateOfflineProperties();

		    if (!results.Success)
		    {
			    results.PrintErrorToast("Could not save column settings");
            }
	    }

	    /// <summary>
	    /// Writes the pending import settings to the current project and returns whether the save
	    /// worked.
	    /// </summary>
	    public static bool SaveImportSettings()
	    {
		    if (ProjectExplorerSupport.Model.CurrentProject.ImportSettings == null)
		    {
			    ProjectExplorerSupport.Model.CurrentProject.ImportSettings = new ImportSettings();
		    }

		    // The column list is rebuilt from the mappings only when ColumnsNeedSaving is set;
		    // otherwise the project keeps its stored list.
		    if (ImportModel.ColumnsNeedSaving)
		    {
			    RefreshImportColumns();
                ProjectExplorerSupport.Model.CurrentProject.ImportSettings.ColumnSettings = ImportModel.ProjectImportColumnSettings.OrderBy(s => s.ColumnIndex).ToList();
		    }

		    ProjectExplorerSupport.Model.CurrentProject.ImportSettings.SkipLines = ImportModel.SkipLines;

		    // The index column is stored under the server time column name when one is selected
		    // and in use; otherwise it is cleared. The same value goes to both ImportModel and the
		    // project.
		    if (ImportModel.UseIndexColumn && ImportModel.SelectedIndexColumn != null)
		    {
			    ImportModel.IndexColumnSetting = new ImportColumnSetting()
			    {
				    ColumnIndex = ImportModel.SelectedIndexColumn.ColumnIndex,
				    ColumnHeader = ImportModel.SelectedIndexColumn.ColumnName,
				    MappedColumnHeader = Resources.ServerTimeColumn,
			    };
		    }
		    else
		    {
			    ImportModel.IndexColumnSetting = null;
		    }

		    ProjectExplorerSupport.Model.CurrentProject.ImportSettings.IndexColumnSetting = ImportModel.IndexColumnSetting;

            var results = ProjectExplorerSupport.Model.CurrentProject.UpdateOfflineProperties();

            if (!results.Success)
            {
	            results.PrintErrorToast($"Could not save import settings");
				return false;
            }

		    // The flag is cleared only after UpdateOfflineProperties succeeds, so a failed save
		    // leaves the columns marked as pending.
		    ImportModel.ColumnsNeedSaving = false;
		    return true;
        }
		#endregion

		/// <summary>
		/// Shows a convert/don't-convert dialog on the UI thread. Awaiting the returned
		/// DispatcherOperation yields the inner Task&lt;bool&gt;, which must also be awaited to get
		/// the answer. HasBeenAskedtoShiftUnsignedData is set whatever the answer.
		/// ConvertUnsignedData is only ever set to true here, on the affirmative button.
		/// </summary>
		public static DispatcherOperation<Task<bool>> AskToConvertQlsmUnsignedData()
		{
			return Application.Current.Dispatcher.InvokeAsync(async () =>
			{
				var dialogResult = await DialogManager.ShowMessageAsync(MainWindowSupport.LabelModeWindow, "Caution: Unsigned Data Detected", Resources.FilesContainUnsignedData + "\n\n" + Resources.Signed16BitDataOnlyMessage, MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
				{
					AffirmativeButtonText = Resources.ConvertAllFilesString,
					NegativeButtonText = Resources.DoNotConvertAllFilesString
				});
				ObjectHelper.ThreadInvoke(() => { ImportModel.HasBeenAskedtoShiftUnsignedData = true; });

				if (dialogResult == MessageDialogResult.Affirmative)
				{
					ObjectHelper.ThreadInvoke(() => { ImportModel.ConvertUnsignedData = true; });
					return true;
				}
				return false;
			});
		}

		/// <summary>
		/// Returns an error message, or null for a usable name. Checks run in order: empty, invalid
		/// characters, blank name part, missing extension. Example: "  .csv" has no invalid
		/// characters, but its name part "  " trims to empty, so it is reported as empty. "data"
		/// fails the extension check.
		/// </summary>
		public static string ValidateFileName(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return "File name cannot be empty";
			}

			if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) // Check if there are any invalid characters in the file
			{
				return "'" + fileName + "' contains invalid characters";
			}

			if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(fileName).Trim()))
			{
				return "File name cannot be empty";
			}

			if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
			{
				return "'" + fileName + "' does not have an extension";
			}

			return null;
		}

		/// <summary>
		/// Only the extension is compared, ignoring case. The method returns null when the file is
		/// CSV, WAV or QLSM.
		/// </summary>
		public static string ValidateCaptureFileExtension(string filePath)
		{
			// Make sure file is CSV, WAV or QLSM
			if (!Path.GetExtension(filePath).Equals(Resources.ExtensionCsv, StringComparison.OrdinalIgnoreCase) && !Path.GetExtension(filePath).Equals(Resources.ExtensionWav, StringComparison.OrdinalIgnoreCase) && !Path.GetExtension(filePath).Equals(Resources.ExtensionQlsm, StringComparison.OrdinalIgnoreCase))
			{
				return "'" + Path.GetFileName(filePath) + "' must be a CSV, WAV, or QLSM file extension";
			}

			return null;
		}

		/// <summary>
		/// Runs three checks and returns null when all pass: invalid path characters, an MP4 or MOV
		/// extension, then resolution. Relative paths are resolved against the folder of the
		/// current project file. Any exception from that resolution becomes an "is invalid"
		/// message.
		/// </summary>
		public static string ValidateVideoFilePath(string filePath)
		{
			if (filePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0) // Check if there are any invalid characters in the file
			{
				return "Video path '" + filePath + "' contains invalid characters";
			}

			// Make sure file is MP4 or MOV
			if (!Path.GetExtension(filePath).Equals(Resources.ExtensionMp4, StringComparison.OrdinalIgnoreCase) && !Path.GetExtension(filePath).Equals(Resources.ExtensionMov, StringComparison.OrdinalIgnoreCase))
			{
				return "Video file '" + Path.GetFileName(filePath) + "' must be a MP4 or MOV file extension";
			}

			// Make sure the path can be resolved relative to the project location
			try
			{
				Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ProjectExplorerSupport.Model.CurrentProjectFilePath), filePath));
			}
			catch (Exception)
			{
				return "Video path '" + filePath + "' is invalid";
			}

			return null;
		}

		/// <summary>
		/// Always sets ImportSensorData as a side effect. It keeps paths whose extension, ignoring
		/// case, is CSV, WAV or QLSM, and logs each rejected one. Except works on sets, so a
		/// repeated rejected path is logged once, while repeated accepted paths are kept. Returned
		/// entries carry only a name and a full path.
		/// </summary>
		public static List<ImportFile> LoadRawSensorFiles(List<string> filePaths)
		{
			// This combination of file types (CSV + potentially QLSM/WAV) triggers the 
			// sensor data import as opposed to the DAI import, which follows a different path.
			ImportModel.ImportSensorData = true;

			// Filter valid file paths
			var importPaths = filePaths.Where(filenames => Path.GetExtension(filenames).Equals(Resources.ExtensionCsv, StringComparison.OrdinalIgnoreCase) ||
			                                               Path.GetExtension(filenames).Equals(Resources.ExtensionWav, StringComparison.OrdinalIgnoreCase) ||
			                                               Path.GetExtension(filenames).Equals(Resources.ExtensionQlsm, StringComparison.OrdinalIgnoreCase)).ToList();

			// Identify invalid entries
			var invalidPaths = filePaths.Except(importPaths).ToList();

			// Log errors for unsupported extensions
			foreach (var invalidPath in invalidPaths)
			{
				LogManager.Error(Resources.LogTagImport + " Invalid file extension - " + Path.GetFileName(invalidPath));
			}

			// Prepare import files
			var importFiles = new List<ImportFile>();
			foreach (var validPath in importPaths)
			{
				importFiles.Add(new ImportFile
				{
					FileName = Path.GetFileName(validPath),
					FilePath = validPath,
				});
			}

			return importFiles;
		}

		/// <summary>
		/// Stores the list on the model and refreshes the DAI or raw summary by file type. Base
		/// file selection runs only for sensor data imports.
		/// </summary>
		public static void LoadImportFileList(List<ImportFile> importFiles, FileType fileType)
		{
			ImportModel.ImportFileList = importFiles;

			if (fileType == FileType.Dai)
			{
				ImportModel.RefreshDaiFileSummary();
            }
			else
            {
				ImportModel.RefreshRawFileSummary();
            }

			if (ImportModel.ImportSensorData)
			{
				ImportModel.SelectBaseFile();
			}
        }

		/// <summary>
		/// Returns early with a toast when the account has no subscription. While a recording runs,
		/// it offers the stop prompt and then returns without opening the dialog, whatever the
		/// answer. FilterIndex is 1-based and follows the order of the three filters. DAI or any
		/// other type falls back to 1, the CSV filter. Cancelling the dialog does nothing.
		/// </summary>
		public static async Task SelectFiles(FileType fileType)
		{
			if (!MainWindowSupport.Model.ConnectModel.IsAccountSubscribed)
			{
				LogManager.InfoToast("Must have an active subscription to import new files");
				return;
			}

			// Make sure we are not capturing a dataset currently
			var recordingStatus = await CaptureDataSupport.Model.GetIsRecordingStatus();
			if (recordingStatus)
			{
				var message = "You are currently recording sensor data from a device. In order to import files you must stop the current recording.\n\nDo you want to stop the current recording now?";
				await CaptureDataSupport.StopRecordingPrompt(message);
				return;
			}

			var filterIndex = 1;
			switch (fileType)
			{
				case FileType.Csv:
					filterIndex = 1;
					break;
				case FileType.Wav:
					filterIndex = 2;
					break;
				case FileType.Qlsm:
					filterIndex = 3;
					break;
			}

			var ofd = new OpenFileDialog
			{
				Multiselect = true,
				Filter = Resources.FilterCsvFile + "|" + Resources.FilterWavFile + "|" + Resources.FilterQlsmFile,
				FilterIndex = filterIndex
			};

			var result = ofd.ShowDialog();

			if (result == true)
			{
				// Load Import File List
				var importFiles = LoadRawSensorFiles(ofd.FileNames.ToList());
				LoadImportFileList(importFiles, fileType);

				// If columns are still available for selection go to column select window, otherwise skip straight to the import window
				if (ImportModel.CanCustomizeColumnSchema)
				{
					await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ColumnSelectWindow(true), ChildWindowManager.OverlayFillBehavior.FullWindow);
				}
				else
				{
					await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ImportWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
				}
			}
		}

		/// <summary>
		/// Reads a DAI file as a JSON list of ImportFile and returns it, or null on any failure.
		/// Empty JSON also returns null, after an error toast. Entry checks continue past failures
		/// so every bad entry is logged before returning null. Duplicate, metadata and segment
		/// checks run only after all entries pass. DaiFileLocation is recorded only on success.
		/// </summary>
		public static List<ImportFile> ParseDaiFile(string daiFilePath)
		{
			LogManager.Info(Resources.LogTagImport + " Validating  file '" + Path.GetFileName(daiFilePath) + "'...");

			try
			{
				var text = File.ReadAllText(daiFilePath);
				var importFiles = JsonConvert.DeserializeObject<List<ImportFile>>(text);

				if (importFiles == null)
				{
					LogManager.ErrorToast($"{Resources.LogTagImport} {Path.GetFileName(daiFilePath)} is empty");
					return importFiles;
				}

				// Validate File Settings
				var invalidEntryCount = 0;
				foreach (var importFile in importFiles)
				{
					importFile.FileName = importFile.FileName?.Trim();

					// Validate file name
					var error = ValidateFileName(importFile.FileName);
					if (!string.IsNullOrEmpty(error))
					{
						LogManager.Error(Resources.LogTagImport + " " + error);
						invalidEntryCount++;
						// Later checks need a valid name, so a failing entry skips them.
						continue;
					}

					// Validate file settings
					error = ValidateCaptureFileExtension(importFile.FileName);
					if (!string.IsNullOrEmpty(error))
					{
						LogManager.Error(Resources.LogTagImport + " " + error);
						invalidEntryCount++;
						continue;
					}
					// Example: "Walk 1 .CSV" becomes "Walk 1" + ".csv", so "Walk 1.csv".
					importFile.FileName = Path.GetFileNameWithoutExtension(importFile.FileName).Trim() + Path.GetExtension(importFile.FileName).ToLower();  // make sure extension is lower case

					// Set file path
					importFile.FilePath = Path.Combine(Path.GetDirectoryName(daiFilePath), importFile.FileName);

					var isValidVideoPathField = ParseVideoPaths(importFile);

					if (!isValidVideoPathField)
					{
						LogManager.Error(Resources.LogTagImport + " One or more of the video properties associated with '" + importFile.FileName + "' is invalid");
						invalidEntryCount++;
					}
				}

				if (invalidEntryCount > 0)
				{
					return null;
				}

				// The normalized names are compared, so entries that differed only in extension
				// case or outer spaces can collide here.
				var duplicateFileSettings = ObjectHelper.GetDuplicates(importFiles.Select(l => l.FileName).ToList());

				foreach (var duplicateFileSetting in duplicateFileSettings)
				{
					LogManager.Error(Resources.LogTagImport + " File setting '" + duplicateFileSetting + "' appears more than once");
				}

				if (duplicateFileSettings.Count > 0)
				{
					LogManager.Error(Resources.LogTagImport + " Duplicate file settings found in '" + Path.GetFileName(daiFilePath) + "'");
					return null;
				}

				var isValidMetadataField = ParseMetadata(importFiles);

				if (!isValidMetadataField)
				{
					return null;
				}

				var isValidSegmentField = ParseSegments(importFiles);

				if (!isValidSegmentField)
				{
					return null;
				}

				ImportModel.DaiFileLocation = daiFilePath;

				return importFiles;
			}
			catch (JsonReaderException e)
			{
				LogManager.Error(Resources.LogTagImport + " " + Path.GetFileName(daiFilePath) + " could not be parsed. Check that the JSON properties are formatted correctly in the file");
				ObjectHelper.PrintJsonPropertyDetails(e);
			}
			catch (JsonSerializationException e)
			{
				LogManager.Error(Resources.LogTagImport + " " + Path.GetFileName(daiFilePath) + " could not be parsed. Check that the JSON properties are formatted correctly in the file");
				ObjectHelper.PrintJsonPropertyDetails(e);
			}
			catch (Exception ex)
			{
				LogManager.Error(Resources.LogTagImport + " " + ex.Message);
			}

			return null;
        }

		/// <summary>
		/// Sets FileLength in samples. A positive NumberSamples on the capture is used first.
		/// Otherwise the file is read, but a missing file or another extension leaves FileLength
		/// unchanged.
		/// </summary>
		public static async Task GetFileLength(Capture capture, ImportFile importFile)
		{
			// First, try gathering the number of samples from the file itself
			if (capture.NumberSamples.HasValue && capture.NumberSamples.Value > 0)
			{
				importFile.FileLength = capture.NumberSamples.Value;
				return;
			}

			// If that doesn't work, check manually
			if (!File.Exists(importFile.FilePath))
			{
				return;
			}

			var extension = Path.GetExtension(importFile.FilePath);

			if (extension.Equals(Resources.ExtensionCsv, StringComparison.OrdinalIgnoreCase))
			{
				// The header row is not a sample, so a 101-line CSV gives 100.
				importFile.FileLength = File.ReadLines(importFile.FilePath).Count() - 1;  // CSV - Get File Length minus header row
			}
			else if (extension.Equals(Resources.ExtensionWav, StringComparison.OrdinalIgnoreCase))
			{
				using (var fs = new StreamReader(importFile.FilePath))
				{
					var decoder = new WavReader();
					var wave = decoder.Decode(fs.BaseStream);
					// The length of channel 0 is used as the sample count.
					importFile.FileLength = wave.ChannelData(0).Length;
				}
			}
			else if (extension.Equals(Resources.ExtensionQlsm, StringComparison.OrdinalIgnoreCase))
			{
				var qlsmFile = new QlsmDataFile(importFile.FilePath);
				var mapping = await qlsmFile.ExtractSensorData();
				// The value count of the first mapping entry is used as the sample count.
				importFile.FileLength = mapping.First().Value.Count();
			}
		}

		/// <summary>
		/// Trims each video path in place. The first failing video returns false, so later videos
		/// are not checked. A null or empty Videos list passes. The file name part is checked
		/// before the full path.
		/// </summary>
		public static bool ParseVideoPaths(ImportFile importFile)
		{
			// Validate video paths
			if (importFile.Videos != null && importFile.Videos.Count > 0)
			{
				foreach (var importVideo in importFile.Videos)
				{
					importVideo.VideoPath = importVideo.VideoPath?.Trim();

					if (string.IsNullOrEmpty(importVideo.VideoPath))
					{
						LogManager.Error(Resources.LogTagImport + " video_path cannot be empty");
						return false;
					}

					// Validate file name
					var error = ValidateFileName(Path.GetFileName(importVideo.VideoPath));
					if (error != null)
					{
						LogManager.Error(Resources.LogTagImport + " " + error);
						return false;
					}

					// Validate video path
					error = ValidateVideoFilePath(importVideo.VideoPath);
					if (error != null)
					{
						LogManager.Error(Resources.LogTagImport + " " + error);
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// All three checks run even after a failure, so every problem with the segment is logged.
		/// The result is false if any check fails.
		/// </summary>
		public static bool ValidateImportSegment(ImportSegment importSegment, ImportFile importFile)
		{
			var validSegment = true;

			// Validate Segment Name
			var error = ProjectPropertiesSupport.LabelNameValidation(importSegment.Name);
			if (!string.IsNullOrEmpty(error))
			{
				LogManager.Error(Resources.LogTagImport + " " + error);
				validSegment = false;
			}

			// Validate Segment Label Value
			error = ProjectPropertiesSupport.LabelValueValidation(importSegment.Value);
			if (!string.IsNullOrEmpty(error))
			{
				LogManager.Error(Resources.LogTagImport + " " + error);
				validSegment = false;
			}

			// Validate Segment Location
			var validSegmentLocation = ValidateImportSegmentLocation(importSegment, importFile);
			if (!validSegmentLocation)
			{
				validSegment = false;
			}

			return validSegment;
		}

		/// <summary>
		/// Start may be 0, but End must be positive and greater than Start. The length check
		/// applies only when FileLength is known (above 0). End must be below FileLength because
		/// sample positions start at 0. Example: with FileLength 100, End 99 passes; End 100 fails
		/// and the message reports a length of 99.
		/// </summary>
		public static bool ValidateImportSegmentLocation(ImportSegment importSegment, ImportFile importFile)
		{
			var validSegmentLocation = true;

			// Validate Segment Start and Segment End
			if (importSegment.Start < 0 || importSegment.End <= 0)
			{
				LogManager.Error(Resources.LogTagImport + " '" + importFile.FileName + "' - Segment start and end values must be greater than 0");
				validSegmentLocation = false;
			}

			// Validate Segment End is Greater Than Segment Start
			if (importSegment.End <= importSegment.Start)
			{
				LogManager.Error(Resources.LogTagImport + " '" + importFile.FileName + "' - Segment end (Segment End: '" + importSegment.End.ToString("N0") + "') must be greater than segment start (Segment Start: '" + importSegment.Start.ToString("N0") + "')");
				validSegmentLocation = false;
			}

			// Validate Segment End is less than length
			if ((importFile.FileLength > 0) && (importSegment.End >= importFile.FileLength))
			{
				LogManager.Error(Resources.LogTagImport + " '" + importFile.FileName + "' - Segment end (Segment End: '" + importSegment.End.ToString("N0") + "') cannot be greater than the file length (File Length: '" + (importFile.FileLength - 1).ToString("N0") + "')");
				validSegmentLocation = false;
			}

			return validSegmentLocation;
		}
	}
}

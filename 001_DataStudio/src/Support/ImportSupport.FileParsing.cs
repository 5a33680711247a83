/*
 * Checks import settings and turns capture files into the data files a project stores.
 * ParseSegments and ParseMetadata trim the sessions, segments and metadata of a list of import
 * files, check them and log every problem, returning false if any file fails.
 * ValidateImportColumnHeaders and SetupImportColumnSettings check the user's column renames in
 * ImportModel.RenameColumns, then rebuild ImportModel.ProjectImportColumnSettings and save the new
 * names as the project schema. ParseCaptureFile reads those settings and the current project
 * schema to copy a WAV file, convert a QLSM file to WAV or CSV, or rewrite a CSV, filling in the
 * Capture's path, size and sample count. State is shared through ImportModel and
 * ProjectExplorerSupport.Model.CurrentProject instead of being passed as arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataStudio.BusinessAccess;
using DataStudio.Common.Extractors;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol;
using DataStudio.Models.Import;
using DataStudio.Models.Import.QlsmParser;
using DataStudio.Properties;
using NAudio.Wave;

namespace DataStudio.Support
{
    public partial class ImportSupport
    {
        #region File Model Light

        /// <summary>
        /// Validates the session segments for import
        /// </summary>
        /// <param name="importFiles"></param>  
        /// <returns></returns>
        public static bool ParseSegments(List<ImportFile> importFiles)
        {
            // Starts true and only turns false, so the loop keeps going after a bad file and every
            // problem in every file gets logged.
            var returnValue = true;

            foreach (var file in importFiles)
            {
                var isValid = true;

                // A file with no sessions counts as valid. The duplicate-session check below is
                // skipped for it too.
                if (file.Sessions is null || file.Sessions.Count == 0)
                {
                    continue;
                }

                foreach (var session in file.Sessions)
                {
                    // Trim any leading or trailing whitespace from session name
                    session.SessionName = session.SessionName?.Trim();

                    // The session name is trimmed before this check. A session without segments
                    // skips name validation and the segment checks, but its name still takes part
                    // in the duplicate-session check after the loop.
                    if (session.Segments is null || session.Segments.Count == 0)
                    {
                        continue;
                    }

                    // A non-empty message means the name failed validation. A null or empty result
                    // means it passed.
                    var errorMsg = SessionSupport.Model.SessionNameValidation(session.SessionName);

                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        LogManager.Error(Resources.LogTagImport + " " + errorMsg);
                        isValid = false;
                    }

                    foreach (var segment in session.Segments)
                    {
                        // Values are trimmed in place on the import objects, so callers see the
                        // trimmed text. Trimming before the duplicate check makes " Walk" and
                        // "Walk" collide.
                        segment.Name = segment.Name?.Trim();
                        segment.Value = segment.Value?.Trim();

                        // A failing segment only marks the file invalid. The loop goes on, so
                        // every bad segment in the session is reported.
                        var validatedSegment = ValidateImportSegment(segment, file);

                        if (!validatedSegment)
                        {
                            isValid = false;
                        }
                    }

                    var segmentsUnique = CheckDuplicateSegments(session.Segments);

                    // The check returns false when duplicates exist.
                    if (!segmentsUnique)
                    {
                        isValid = false;
                        LogManager.Error(Resources.LogTagImport + " Duplicate segments found in file " + file.FileName + " - session '" + session.SessionName + "'");
                    }
                }

                // Uses the names already trimmed above. All sessions are included, even those
                // skipped for having no segments.
                var duplicateSettingsList = ObjectHelper.GetDuplicates(file.Sessions.Select(m => { return m.SessionName; }).ToList());

                if (duplicateSettingsList.Count > 0)
                {
                    foreach (var duplicateSetting in duplicateSettingsList)
                    {
                        LogManager.Error(Resources.LogTagImport + " Session '" + duplicateSetting + "' appears more than once");
                    }
                    LogManager.Error(Resources.LogTagImport + " Duplicate session settings found in '" + file.FileName + "'");
                    isValid = false;
                }

                // isValid covers one file. Only its failure is folded into returnValue, so the
                // result is false if at least one file had a problem.
                if (!isValid)
                {
                    returnValue = false;
                    LogManager.Error(Resources.LogTagImport + " '" + file.FileName + "' has invalid segment data");
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Validates that the segment settings do not contain duplicates
        ///   - Name
        ///   - Start and End
        /// </summary>
        /// <param name="segments"></param>
        /// <returns></returns>
        public static bool CheckDuplicateSegments(List<ImportSegment> segments)
        {
            // Example: segments ("Walk",0,100), ("walk",0,100) and ("Walk",100,200) form one group
            // of two under key {walk,0,100}. One error is logged and false is returned.
            var returnValue = true;

            // Labels are compared case-insensitively, and Start and End must match exactly. Two
            // segments with the same label at different positions are allowed. Segments without
            // a name are grouped under a null label.
            var foundDuplicates = segments.GroupBy(s => new { Label = s.Name?.ToLower(), s.Start, s.End })
                                         .Where(g => g.Count() > 1)
                                         .Select(group => group.Key)
                                         .ToList();

            foreach (var duplicate in foundDuplicates)
            {
                // The label shown is the lowercased key, not the original spelling. Start and End
                // are printed with group separators, for example "1,000".
                LogManager.Error(Resources.LogTagImport + " Segment setting '" + duplicate.Label + "' appears more than once at location: (" + duplicate.Start.ToString("N0") + ", " + duplicate.End.ToString("N0") + ")");
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Validate Import File Metadata.
        /// </summary>
        /// <param name="importFiles"></param>  
        /// <returns></returns>
        public static bool ParseMetadata(List<ImportFile> importFiles)
        {
            var returnValue = true;

            foreach (var file in importFiles)
            {
                // A file without metadata is skipped and counts as valid.
                if (file.Metadata is null || file.Metadata.Count == 0)
                {
                    continue;
                }

                var hasErrors = false;

                foreach (var metadata in file.Metadata)
                {
                    metadata.Name = metadata.Name?.Trim();
                    metadata.Value = metadata.Value?.Trim();

                    // Name and value are checked separately, so one entry can log two errors. Both
                    // checks run on the trimmed text.
                    var nameValidationError = ProjectPropertiesSupport.LabelNameValidation(metadata.Name);

                    if (!string.IsNullOrEmpty(nameValidationError))
                    {
                        LogManager.Error(Resources.LogTagImport + " " + nameValidationError);
                        hasErrors = true;
                    }

                    var valueValidationError = ProjectPropertiesSupport.LabelValueValidation(metadata.Value);

                    if (!string.IsNullOrEmpty(valueValidationError))
                    {
                        LogManager.Error(Resources.LogTagImport + " " + valueValidationError);
                        hasErrors = true;
                    }
                }

                // The duplicate-name check runs only when every entry passed validation. A file
                // with both kinds of problem reports only the validation errors on this pass.
                if (hasErrors)
                {
                    returnValue = false;
                    LogManager.Error(Resources.LogTagImport + " '" + file.FileName + "' has invalid metadata");
                }
                else
                {
                    var duplicateMetadatasList = ObjectHelper.GetDuplicates(file.Metadata.Select(m => { return m.Name; }).ToList());

                    if (duplicateMetadatasList.Count > 0)
                    {
                        foreach (var duplicateMetadata in duplicateMetadatasList)
                        {
                            LogManager.Error(Resources.LogTagImport + " File metadata '" + duplicateMetadata + "' appears more than once");
                        }
                        LogManager.Error(Resources.LogTagImport + " Duplicate metadata settings found in '" + file.FileName + "'");
                        returnValue = false;
                    }
                }
            }

            return returnValue;
        }

        #endregion File Model Light

        /// <summary>
        /// Validates column headers from filters window to ensure they are unique and not null
        /// </summary>
        /// <returns></returns>
        public static bool ValidateImportColumnHeaders()
        {
            // Writes each problem into the row's ErrorText and returns false if any row failed.
            // The checks for each row run in order and stop at the first failure: format rules,
            // then the reserved server-time name, then numeric text.
            var isError = false;

            foreach (var column in ImportModel.RenameColumns)
            {
                column.RenameColumn = column.RenameColumn?.Trim();

                var columnValidationError = ValidateColumnHeader(column.RenameColumn);
                if (!string.IsNullOrEmpty(columnValidationError))
                {
                    column.ErrorText = columnValidationError;
                    isError = true;
                }
                else if (column.RenameColumn.Equals(Resources.ServerTimeColumn, StringComparison.OrdinalIgnoreCase))
                {
                    column.ErrorText = "'" + Resources.ServerTimeColumn + "' is a reserved column name";
                    isError = true;
                }
                else
                {
                    // A header that passes the earlier rules but parses as a number under the
                    // current culture is rejected.
                    if (double.TryParse(column.RenameColumn, out _))
                    {
                        column.ErrorText = "Column header is invalid";
                        isError = true;
                    }
                }
            }

            // Every rename takes part, including ones that already failed. Any row equal to a
            // reported duplicate, ignoring case, gets the uniqueness message, which replaces any
            // message set above.
            var duplicateColumnsList = ObjectHelper.GetDuplicates(ImportModel.RenameColumns.Select(c => { return c.RenameColumn; }).ToList());

            if (duplicateColumnsList.Count > 0)
            {
                foreach (var column in ImportModel.RenameColumns)
                {
                    if (duplicateColumnsList.Any(c => c.Equals(column.RenameColumn, StringComparison.OrdinalIgnoreCase)))
                    {
                        column.ErrorText = "Columns must be unique";
                        isError = true;
                    }
                }
            }

            if (isError)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Assigns the mapped column names and prepares the Project Schema
        /// </summary>
        /// <returns></returns>
        public static bool SetupImportColumnSettings()
        {
            // On failure, ImportModel's settings and mapping flags are left as they were. The
            // trimmed names and each row's ErrorText remain for display.
            var renameValidated = ValidateImportColumnHeaders();

            if (!renameValidated)
            {
                return false;
            }

            // The settings are rebuilt from scratch. Every file column is first reset to unmapped,
            // then each rename row is marked mapped and gets one setting.
            ImportModel.ProjectImportColumnSettings.Clear();

            foreach (var column in ImportModel.FileColumnsNoIndex)
            {
                column.IsMapped = false;
            }

            var newColumns = new List<string>();
            foreach (var column in ImportModel.RenameColumns)
            {
                column.IsMapped = true;

                // Each setting keeps the original position and header with the new name.
                // ParseCaptureFile later matches file columns by header alone, or by position and
                // header together.
                ImportModel.ProjectImportColumnSettings.Add(new ImportColumnSetting()
                {
                    ColumnIndex = column.ColumnIndex,
                    ColumnHeader = column.ColumnName,
                    MappedColumnHeader = column.RenameColumn
                });

                newColumns.Add(column.RenameColumn);
            }

            // The schema is saved in the order of the rename rows, after the settings have been
            // rebuilt.
            ProjectSelectSupport.SaveProjectSchema(newColumns);

            SaveImportColumnSettings();

            ImportModel.SetupMapping();

            return true;
        }

        /// <summary>
        /// Flags gaps in the integer sequence column and does not fail the import. The header row
        /// is removed from a copy, so the caller's list is untouched. Example: values 1,2,5,6 give
        /// 5-2=3, so "2" is logged as a gap location. A first value of 3 logs "0", because the
        /// previous value starts at 0. Values that repeat or go down are not flagged. A non-integer
        /// value makes int.Parse throw, and ParseCaptureFile's catch logs it.
        /// </summary>
        private static void ValidateIndexColumn(Capture capture, List<string> linesToImport, int sequenceColumnIndex)
        {
            var droppedPacketsLocations = new List<string>();
            var previousRowSequenceNumber = 0;
            var rows = new List<string>(linesToImport);
            rows.RemoveAt(0);

            foreach (var row in rows)
            {
                var rowStrings = row.Split(',');
                var currentRowSequenceNumber = int.Parse(rowStrings[sequenceColumnIndex]);

                if (currentRowSequenceNumber - previousRowSequenceNumber > 1)
                {
                    droppedPacketsLocations.Add($"{previousRowSequenceNumber}");
                }
                previousRowSequenceNumber = currentRowSequenceNumber;
            }

            if (droppedPacketsLocations.Count > 0)
            {
                LogManager.Error(Resources.LogTagImport + $" '{capture.NameWithExtension}' had dropped packets at the following locations: {string.Join(", ", droppedPacketsLocations.ToArray())}");
                capture.HasDroppedPackets = true;
            }
        }

        public static void LogImportError(string fileName, string errorMessage)
        {
            LogManager.Error(Resources.LogTagImport + $" '{fileName}' could not be imported");
            LogManager.Error(Resources.LogTagImport + " " + errorMessage);
        }

        /// <summary>
        /// Returns false after logging, or after a failure from a called helper, and never throws
        /// past its own catch. The capture's name and path are set early, so they are filled in
        /// even when the method later returns false.
        /// </summary>
        public static async Task<bool> ParseCaptureFile(string oldPath, string newPath, Capture capture)
        {
            try
            {
                var originalFileName = Path.GetFileName(oldPath);

                LogManager.Info(Resources.LogTagImport + " copying file '" + originalFileName + "'...");

                // Only the extension is lowercased: "Run1.CSV" becomes "Run1.csv".
                newPath = Path.ChangeExtension(newPath, Path.GetExtension(newPath).ToLower());
                capture.NameWithExtension = Path.GetFileName(newPath);
                capture.LocalFilePath = newPath;

                // A WAV file is checked, counted and copied as it is. None of the column handling
                // below applies to it.
                if (Path.GetExtension(newPath).Equals(Resources.ExtensionWav, StringComparison.OrdinalIgnoreCase))
                {
                    var resultAudio = MainWindowSupport.Extractor.ValidateAudioData(oldPath, false, false);

                    if (resultAudio is null)
                    {
                        return false;
                    }

                    capture.NumberSamples = resultAudio.NumberSamples;

                    // Paths that differ only in letter case are treated as the same file and
                    // renamed. Other paths are copied. File.Copy without overwrite fails if the
                    // target already exists, and the catch below logs that as an import error.
                    if (!oldPath.Equals(newPath))
                    {
                        if (oldPath.Equals(newPath, StringComparison.OrdinalIgnoreCase))
                        {
                            FileOperations.RenameFile(oldPath, newPath);
                        }
                        else
                        {
                            File.Copy(oldPath, newPath);
                        }
                    }

                    var fileInfo = new FileInfo(newPath);
                    capture.FileSize = (int)fileInfo.Length;

                    return true;
                }

                // The user's skip-lines setting applies only to CSV files. QLSM and other files
                // start reading at their first line.
                var skipLines = 0;

                if (Path.GetExtension(newPath).Equals(Resources.ExtensionCsv, StringComparison.OrdinalIgnoreCase))
                {
                    skipLines = ImportModel.SkipLines;
                }
                else if (Path.GetExtension(newPath).Equals(Resources.ExtensionQlsm, StringComparison.OrdinalIgnoreCase))
                {
                    var qlsmFile = new QlsmDataFile(oldPath);
                    var dictionary = await qlsmFile.ExtractSensorData();

                    // An empty sensor dictionary returns false without logging anything here.
                    // Otherwise the sample count comes from the first sensor's series.
                    if (dictionary.Count == 0) 
                    {
                        return false;
                    }

                    capture.NumberSamples = dictionary.First().Value.Count();

                    // A QLSM file with audio becomes a WAV file next to newPath and returns early,
                    // so its sensor dictionary is not written out. The format is mono, with the
                    // rate and bit depth read from the audio sensor's header entry.
                    if (qlsmFile.HasAudioData)
                    {
                        var wavFilename = Path.ChangeExtension(newPath, Resources.ExtensionWav);
         
                        capture.NameWithExtension = Path.GetFileName(wavFilename);
                        capture.LocalFilePath = wavFilename;

                        try
                        {
                            var qlsmAudio = (QlsmAudio)qlsmFile.FileHeader.FileHeaderData.GetSensorFormatFromHeader(DeviceCommandValues.SensorAudio);
                            var waveFormat = new WaveFormat(qlsmAudio.Rate, qlsmAudio.NumBits, 1);
                            var memoryStream = new MemoryStream(qlsmFile.AudioBytes.ToArray());
                            var rawSourceWaveStream = new RawSourceWaveStream(memoryStream, waveFormat);
                            WaveFileWriter.CreateWaveFile(wavFilename, rawSourceWaveStream);
                        }
                        catch (Exception ex)
                        {
                            LogImportError(Path.GetFileName(oldPath), ex.Message);
                            return false;
                        }

                        var fileInfo = new FileInfo(wavFilename);
                        capture.FileSize = (int)fileInfo.Length;

                        return true;
                    }

                    // A QLSM file without audio is written as a CSV file. oldPath and newPath then
                    // both point at that file, so the steps below read it and rewrite it in place.
                    // The unchanged-file branch does not copy it, since the two paths are equal.
                    var csvFilename = Path.ChangeExtension(newPath, Resources.ExtensionCsv);
                    capture.LocalFilePath = csvFilename;
                    capture.NameWithExtension = Path.GetFileName(csvFilename);

                    var result = ProjectExplorerSupport.CreateCSVFileFromDictionary(csvFilename, dictionary);

                    if (!result)
                    {
                        LogManager.Error(Resources.LogTagImport + " '" + Path.GetFileName(oldPath) + "' could not be imported");
                        return false;
                    }

                    // From here on, errors for a converted QLSM file are logged under the
                    // generated CSV's name.
                    oldPath = csvFilename;
                    newPath = csvFilename;
                }

                // The whole file is held in memory. Two lines or fewer, such as a header and one
                // data row, count as empty. This count is taken before any skipped lines are
                // removed.
                var linesToImport = File.ReadAllLines(oldPath);

                if (linesToImport.Count() <= 2)
                {
                    LogImportError(originalFileName, "File is empty");
                    return false;
                }

                var isLinesChanged = false;

                var updatedlinesToImport = new List<string>(linesToImport);

                if (skipLines > 0)
                {
                    // Asking to skip more lines than the file has is rejected.
                    if (skipLines > updatedlinesToImport.Count())
                    {
                        LogImportError(originalFileName, "File length is less than the skip lines setting");
                        return false;
                    }

                    updatedlinesToImport.RemoveRange(0, skipLines);
                    isLinesChanged = true;
                }

                // Fields are split on every comma. Only the header, the first data row and the
                // last data row are compared. Example: a 4-field header with a 3-field last row is
                // rejected, and rows in between are not checked.
                var currentFileColumns = updatedlinesToImport[0].Split(',').ToList();
                var firstDataRow = updatedlinesToImport[1].Split(',').ToList();
                var lastDataRow = updatedlinesToImport[updatedlinesToImport.Count - 1].Split(',').ToList();

                if (currentFileColumns.Count != firstDataRow.Count || currentFileColumns.Count != lastDataRow.Count)
                {
                    LogImportError(originalFileName, "The column headers do not match the number of sensor data columns");
                    return false;
                }

                // Only header names are trimmed. Data values keep their spacing.
                for (var i = 0; i < currentFileColumns.Count; i++)
                {
                    currentFileColumns[i] = currentFileColumns[i].Trim();
                }                

                // When both the saved setting headers and the file headers are unique, columns are
                // matched by name alone. Otherwise a column must match both its saved position and
                // its header.
                var settingsHeadersUnique = ObjectHelper.GetDuplicates(ImportModel.ProjectImportColumnSettings.Select(s => { return s.ColumnHeader; }).ToList()).Count == 0;
                var fileHeadersUnique = ObjectHelper.GetDuplicates(currentFileColumns).Count == 0;
                var headersUnique = settingsHeadersUnique & fileHeadersUnique;

                var indexColumnSetting = ImportModel.IndexColumnSetting;
                var indexColumn = -1;

                // The configured index column is renamed to the server-time column in the header
                // line. Example: setting "seq" and header "time,seq,x" give index 1 and the header
                // "time,<server-time>,x".
                if (indexColumnSetting != null)
                {
                    if (headersUnique)
                    {
                        indexColumn = currentFileColumns.IndexOf(indexColumnSetting.ColumnHeader);

                        if (indexColumn < 0)
                        {
                            LogImportError(originalFileName, "The index column (" + indexColumnSetting.ColumnHeader + ") could not be found");
                            return false;
                        }
                    }
                    else
                    {
                        indexColumn = indexColumnSetting.ColumnIndex;

                        // Matching by position needs the header at the saved index to be equal
                        // exactly, with case taken into account.
                        if (currentFileColumns.Count <= indexColumn || !currentFileColumns[indexColumn].Equals(indexColumnSetting.ColumnHeader))
                        {
                            LogImportError(originalFileName, $"The index column ({indexColumn}) does not match");
                            return false;
                        }
                    }

                    if (!indexColumnSetting.ColumnHeader.Equals(Resources.ServerTimeColumn))
                    {
                        currentFileColumns[indexColumn] = Resources.ServerTimeColumn;
                        updatedlinesToImport[0] = string.Join(",", currentFileColumns.ToArray());
                        isLinesChanged = true;
                    }
                }

                // Holds the positions of raw columns to drop from every row. They index the full
                // split row, not newFileColumns.
                var removeIndexes = new List<int>();

                var newFileColumns = new List<string>(currentFileColumns);

                var columnDifferences = false;

                if (ImportModel.ProjectImportColumnSettings.Count > 0)
                {
                    // The server-time column is left out of the comparison, so the sequence column
                    // does not count as a difference.
                    columnDifferences = CheckForColumnDifferences(
                        newFileColumns.Where(c => !c.Equals(Resources.ServerTimeColumn)).ToList(),
                        ImportModel.ProjectImportColumnSettings);
                }

                // If there are column settings set and no sequence index detected
                if (ImportModel.ProjectImportColumnSettings.Count > 0 && indexColumn == -1 && newFileColumns.Contains(Resources.ServerTimeColumn))
                {
                    // The file already has a server-time column that no index setting claimed, so
                    // the full remapping below is forced.
                    columnDifferences = true;
                }

                if (columnDifferences)
                {
                    var columnValidated = ValidateColumnHeaders(originalFileName, currentFileColumns, ImportModel.ProjectImportColumnSettings, headersUnique);

                    if (!columnValidated)
                    {
                        return false;
                    }

                    // Rebuilt to hold only the columns that are kept, under their mapped names,
                    // while currentFileColumns keeps every position. Example: header "a,b,c" with
                    // settings a→X and c→Z gives newFileColumns [X,Z], removeIndexes [1] and a
                    // header line "X,b,Z"; "b" is removed when the rows are filtered.
                    newFileColumns = new List<string>();

                    // validate column headers and ignore columns
                    for (var i = 0; i < currentFileColumns.Count(); i++)
                    {
                        if (i == indexColumn)
                        {
                            newFileColumns.Add(Resources.ServerTimeColumn);
                            continue;
                        }

                        var currentColumnHeader = currentFileColumns[i];

                        ImportColumnSetting setting = null;

                        if (headersUnique)
                        {
                            setting = ImportModel.ProjectImportColumnSettings.FirstOrDefault(c => c.ColumnHeader.Equals(currentColumnHeader));
                        }
                        else
                        {
                            setting = ImportModel.ProjectImportColumnSettings.FirstOrDefault(c => c.ColumnIndex == i && c.ColumnHeader.Equals(currentColumnHeader));
                        }

                        if (setting is null)
                        {
                            removeIndexes.Add(i);
                            isLinesChanged = true;

                        }
                        else
                        {
                            currentFileColumns[i] = setting.MappedColumnHeader;
                            // The header line is rejoined after each rename, so once the loop ends
                            // it holds every mapped name.
                            updatedlinesToImport[0] = string.Join(",", currentFileColumns.ToArray());
                            newFileColumns.Add(setting.MappedColumnHeader);
                            isLinesChanged = true;
                        }
                    }
                }

                // Schema and header checks ignore the sequence column. It is added or validated
                // separately below.
                var fileColumnsWithoutSequenceNumber = newFileColumns.Where(c => !c.Equals(Resources.ServerTimeColumn)).ToList();

                var fileIsValid = IsValidFile(fileColumnsWithoutSequenceNumber, newPath);

                if (!fileIsValid)
                {
                    return false;
                }

                if (!newFileColumns.Contains(Resources.ServerTimeColumn))
                {
                    // With no sequence column, one is generated. Its name goes in front of the
                    // header list, and each pending drop index shifts by one to match a new first
                    // field in each row.
                    updatedlinesToImport = CSVSensorExtractor.AddSequenceColumn(updatedlinesToImport);

                    newFileColumns.Insert(0, Resources.ServerTimeColumn);

                    isLinesChanged = true;

                    for (var i = 0; i < removeIndexes.Count; i++)
                    {
                        removeIndexes[i]++;
                    }
                }
                else
                {
                    if (indexColumn < 0)
                    {
                        // With no configured index, the existing server-time column's position is
                        // used for the gap check.
                        indexColumn = newFileColumns.IndexOf(Resources.ServerTimeColumn);
                    }

                    // Gaps only set HasDroppedPackets and log the locations. The import still goes
                    // on.
                    ValidateIndexColumn(capture, updatedlinesToImport, indexColumn);
                }

                if (removeIndexes.Count() > 0)
                {
                    // The first data row, with the dropped fields removed, is checked against the
                    // kept column names before anything is written.
                    var removedIndexesHeaders = ParseIgnoreColumns(updatedlinesToImport[1], removeIndexes);

                    var validated = ValidateSensorData(originalFileName, newFileColumns, removedIndexesHeaders);

                    if (!validated)
                    {
                        return false;
                    }

                    // Overwrites newPath with every line, dropped fields removed, including the
                    // already renamed header. The lines were read fully into memory earlier, so
                    // rewriting a converted CSV in place is possible.
                    var newPathIgnoredIndexesWriter = new StreamWriter(newPath, false);

                    foreach (var sensorDataRow in updatedlinesToImport)
                    {
                        var linesRemovedIgnore = ParseIgnoreColumns(sensorDataRow, removeIndexes);
                        var linesRemovedIgnoreString = string.Join(",", linesRemovedIgnore.ToArray());
                        newPathIgnoredIndexesWriter.WriteLine(linesRemovedIgnoreString);
                    }
                    newPathIgnoredIndexesWriter.Close();
                }
                else
                {
                    var isSensorDataValid = ValidateSensorData(originalFileName, newFileColumns, updatedlinesToImport[1].Split(',').ToList());

                    if (!isSensorDataValid)
                    {
                        return false;
                    }

                    // An untouched file is copied or renamed like a WAV file. Any change, such as
                    // skipped lines, a renamed header or an added sequence column, writes the
                    // lines held in memory instead.
                    if (!isLinesChanged)
                    {
                        if (!oldPath.Equals(newPath))
                        {
                            if (oldPath.Equals(newPath, StringComparison.OrdinalIgnoreCase))
                            {
                                FileOperations.RenameFile(oldPath, newPath);
                            }
                            else
                            {
                                File.Copy(oldPath, newPath);
                            }
                        }
                    }
                    else
                    {
                        if (removeIndexes.Count() == 0)
                        {
                            File.WriteAllLines(newPath, updatedlinesToImport);
                        }
                    }
                }

                // The size is measured from the final file. The sample count is the number of
                // lines minus the header, after skipped lines are removed. Example: a header and
                // 500 rows give 500. For a converted QLSM file this replaces the count taken from
                // the dictionary.
                var newFileInfo = new FileInfo(newPath);
                capture.FileSize = (int)newFileInfo.Length;
                capture.NumberSamples = updatedlinesToImport.Count - 1;

                // The first import into a project with no schema sets the schema to its
                // non-sequence columns, sorted alphabetically.
                if (ProjectExplorerSupport.Model.CurrentProject.ProjectSchema.Count == 0)
                {
                    var noSequenceHeaders = newFileColumns.Where(c => !c.Equals(Resources.ServerTimeColumn)).OrderBy(s => { return s; }).ToList();
                    ProjectSelectSupport.SaveProjectSchema(noSequenceHeaders);
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception, such as an unreadable file, a bad integer in the sequence column
                // or an existing copy target, ends the import as a logged failure.
                LogImportError(Path.GetFileName(oldPath), e.Message);
                return false;
            }
        }

        /// <summary>
        /// Keeps the fields whose position is not listed. Example: "1,a,b,c" with removeIndexes [2]
        /// gives ["1","a","c"].
        /// </summary>
        private static List<string> ParseIgnoreColumns(string rowString, List<int> removeIndexes)
        {
            var stringRowValues = rowString.Split(',');
            var filteredRow = new List<string>();
            for (var i = 0; i < stringRowValues.Count(); i++)
            {
                if (!removeIndexes.Contains(i))
                {
                    filteredRow.Add(stringRowValues[i]);
                }
            }
            return filteredRow;
        }

        /// <summary>
        /// Runs three checks in order: schema match, then each header's format, then duplicates.
        /// The first failure is logged with the file name and returns false.
        /// </summary>
        private static bool IsValidFile(List<string> newFileColumns, string newPath)
        {
            var namesMatch = CheckProjectSchemaMatch(newFileColumns);

            if (!namesMatch)
            {
                LogManager.Error(Resources.LogTagImport + " " + Path.GetFileName(newPath) + ". The column names do not match the current project column names." +
                    "\n\nProject Columns:\n" + string.Join(", ", ProjectExplorerSupport.Model.CurrentProject.ProjectSchema) +
                    "\n\nFile Columns:\n" + string.Join(",", newFileColumns));
                return false;
            }

            foreach (var currentColumn in newFileColumns)
            {
                var columnValidationError = ValidateColumnHeader(currentColumn);

                if (!string.IsNullOrEmpty(columnValidationError))
                {
                    LogManager.Error(Resources.LogTagImport + " " + Path.GetFileName(newPath) + ". Column header validation: " + columnValidationError);
                    return false;
                }
            }

            var duplicates = ObjectHelper.GetDuplicates(newFileColumns);

            if (duplicates.Count > 0)
            {
                LogManager.Error(Resources.LogTagImport + " " + Path.GetFileName(newPath) + ". Cannot have duplicate column headers");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the new import file columns match the current project schema. 
        /// </summary>
        /// <param name="currentFileColumns">the columns parsed from the file</param>
        /// <returns>true if the project schema exactly matches the imported file</returns>
        private static bool CheckProjectSchemaMatch(List<string> currentFileColumns)
        {
            // A set comparison, so order and repeated names are ignored, and strings are compared
            // with case taken into account. An empty schema accepts any columns. Example: schema
            // [x,y] matches file [y,x], but not [x,y,z].
            var currentProjectSchema = ProjectExplorerSupport.Model.CurrentProject.ProjectSchema;

            if (currentProjectSchema.Count > 0)
            {
                var fileMinusProjectSchema = currentFileColumns.Except(currentProjectSchema);
                var projectSchemaMinusFile = currentProjectSchema.Except(currentFileColumns);

                if (fileMinusProjectSchema.Count() > 0 || projectSchemaMinusFile.Count() > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validate the column label name.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static string ValidateColumnHeader(string columnName)
        {
            // Returns the first failing rule's message, or null when the name passes every rule.
            // The reserved-text check is case-sensitive and matches anywhere in the name, so a
            // name containing "Magnitude_ST_" that passes the regex is still rejected.
            if (string.IsNullOrEmpty(columnName))
            {
                return "Column headers cannot be empty";
            }

            if (columnName.Contains(" "))
            {
                return columnName + " cannot have spaces";
            }

            if (columnName.Contains("-"))
            {
                return columnName + " cannot have dashes";
            }

            if (!ProjectExplorerSupport.ValidColumnHeaderRegex.IsMatch(columnName))
            {
                return columnName + " contains invalid characters";
            }

            if (columnName.Contains("Magnitude_ST_"))
            {
                return "Magnitude_ST_ is a reserved column name";
            }
            return null;
        }
    }
}

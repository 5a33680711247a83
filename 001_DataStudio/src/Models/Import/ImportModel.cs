namespace DataStudio.Models.Import
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using DataStudio.Common.Utilities;
    using DataStudio.Common.Utilities.Enumerations;
    using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
    using DataStudio.DataAccess.DataTransferObjects.Project;
    using DataStudio.Models.Import.QlsmParser;
    using DataStudio.Properties;
    using DataStudio.Support;

    /// <summary>
    /// State of an import between the column-select, rename, format and summary windows: the files
    /// and what becomes of them, the columns of the base file and how they map to the project
    /// schema, and the import options. Column settings, index column and skip lines belong to the
    /// project and outlive ClearModel.
    /// </summary>
    public class ImportModel : ObservableContent
    {
        private bool importSensorData;
        private bool importSegments = true;
        private bool importMetadata = true;
        private bool importVideoInformation = true;
        private VideoPathType videoPathType = VideoPathType.Absolute;
        private bool autoUpload;
        private List<FileColumn> fileColumns = new List<FileColumn>();
        private FileColumn selectedIndexColumn;
        private bool useIndexColumn;
        private int skipLines;
        private int selectedTabIndex;
        private string importErrorText;
        private string indexColumnErrorText;
        private string setupSchemaErrorText;

        public List<ImportFile> ImportFileList { get; set; } = new List<ImportFile>();

        /// <summary>
        /// Files that become new captures.
        /// </summary>
        public List<ImportFile> FilesToBeAdded { get; private set; } = new List<ImportFile>();

        /// <summary>
        /// DAI entries of captures already in the project, whose segments, metadata and videos are
        /// updated.
        /// </summary>
        public List<ImportFile> FilesToBeUpdated { get; private set; } = new List<ImportFile>();

        public string DaiFileLocation { get; set; }

        /// <summary>
        /// True when data files are imported (raw files, or DAI entries with a data file beside
        /// the DAI file), which takes the import through the column and configuration windows.
        /// </summary>
        public bool ImportSensorData
        {
            get => importSensorData;
            set
            {
                importSensorData = value;
                OnPropertyChanged(nameof(ImportSensorData));
            }
        }

        public bool ImportSegments
        {
            get => importSegments;
            set
            {
                importSegments = value;
                OnPropertyChanged(nameof(ImportSegments));
            }
        }

        public bool ImportMetadata
        {
            get => importMetadata;
            set
            {
                importMetadata = value;
                OnPropertyChanged(nameof(ImportMetadata));
            }
        }

        public bool ImportVideoInformation
        {
            get => importVideoInformation;
            set
            {
                importVideoInformation = value;
                OnPropertyChanged(nameof(ImportVideoInformation));
            }
        }

        /// <summary>
        /// What the video paths of the imported files are relative to.
        /// </summary>
        public VideoPathType VideoPathType
        {
            get => videoPathType;
            set
            {
                videoPathType = value;
                OnPropertyChanged(nameof(VideoPathType));
            }
        }

        public bool AutoUpload
        {
            get => autoUpload;
            set
            {
                autoUpload = value;
                OnPropertyChanged(nameof(AutoUpload));
            }
        }

        public BusinessAccess.CaptureConfiguration ImportCaptureConfiguration { get; set; }

        /// <summary>
        /// True when no imported file has columns (wave files, or device files holding audio).
        /// </summary>
        public bool IsAudioFile { get; private set; }

        /// <summary>
        /// The columns of the base file, in file order.
        /// </summary>
        public List<FileColumn> FileColumns
        {
            get => fileColumns;
            set
            {
                fileColumns = value;
                OnPropertyChanged(nameof(FileColumns));
                OnPropertyChanged(nameof(FileColumnsNoIndex));
            }
        }

        /// <summary>
        /// The columns that can become sensor columns: all but the index column and a sequence
        /// column, which the import makes itself.
        /// </summary>
        public List<FileColumn> FileColumnsNoIndex => FileColumns.Where(c => !(UseIndexColumn && c == SelectedIndexColumn) && c.ColumnName != Resources.ServerTimeColumn).ToList();

        /// <summary>
        /// The selected columns, which the rename window names.
        /// </summary>
        public List<FileColumn> RenameColumns => FileColumnsNoIndex.Where(c => c.IsSelected).ToList();

        /// <summary>
        /// File columns can be chosen and named only while the project has no schema yet; after
        /// that they are mapped onto it.
        /// </summary>
        public bool CanCustomizeColumnSchema => !IsAudioFile && FileColumnsNoIndex.Count > 0 && (ProjectExplorerSupport.Model.CurrentProject?.ProjectSchema?.Count ?? 0) == 0;

        public List<ImportColumnSetting> ProjectImportColumnSettings { get; set; } = new List<ImportColumnSetting>();

        public ObservableCollection<SchemaColumnMapping> ProjectSchemaMappings { get; } = new ObservableCollection<SchemaColumnMapping>();

        /// <summary>
        /// Set when the mappings differ from the saved column settings, so the import saves them.
        /// </summary>
        public bool ColumnsNeedSaving { get; set; }

        public ImportColumnSetting IndexColumnSetting { get; set; }

        public FileColumn SelectedIndexColumn
        {
            get => selectedIndexColumn;
            set
            {
                selectedIndexColumn = value;
                IndexColumnErrorText = null;
                OnPropertyChanged(nameof(SelectedIndexColumn));
                OnPropertyChanged(nameof(FileColumnsNoIndex));
            }
        }

        public bool UseIndexColumn
        {
            get => useIndexColumn;
            set
            {
                useIndexColumn = value;
                IndexColumnErrorText = null;
                OnPropertyChanged(nameof(UseIndexColumn));
                OnPropertyChanged(nameof(FileColumnsNoIndex));
            }
        }

        /// <summary>
        /// Lines skipped at the start of each CSV file, before its header.
        /// </summary>
        public int SkipLines
        {
            get => skipLines;
            set
            {
                skipLines = value;
                OnPropertyChanged(nameof(SkipLines));
                if (FilesToBeAdded.Count > 0)
                {
                    SelectBaseFile();
                }
            }
        }

        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public string ImportErrorText
        {
            get => importErrorText;
            set
            {
                importErrorText = value;
                OnPropertyChanged(nameof(ImportErrorText));
            }
        }

        public string IndexColumnErrorText
        {
            get => indexColumnErrorText;
            set
            {
                indexColumnErrorText = value;
                OnPropertyChanged(nameof(IndexColumnErrorText));
            }
        }

        public string SetupSchemaErrorText
        {
            get => setupSchemaErrorText;
            set
            {
                setupSchemaErrorText = value;
                OnPropertyChanged(nameof(SetupSchemaErrorText));
            }
        }

        /// <summary>
        /// The answer to the unsigned-data question, asked once per import.
        /// </summary>
        public bool HasBeenAskedtoShiftUnsignedData { get; set; }

        public bool ConvertUnsignedData { get; set; }

        /// <summary>
        /// Forgets the files, their columns and the error texts of this import.
        /// </summary>
        public void ClearModel()
        {
            ImportFileList = new List<ImportFile>();
            FilesToBeAdded = new List<ImportFile>();
            FilesToBeUpdated = new List<ImportFile>();
            DaiFileLocation = null;
            ImportSensorData = false;
            IsAudioFile = false;
            ColumnsNeedSaving = false;
            SelectedTabIndex = 0;
            ImportErrorText = null;
            IndexColumnErrorText = null;
            SetupSchemaErrorText = null;
            ClearUnsignedConversionObjects();
        }

        public void ClearUnsignedConversionObjects()
        {
            HasBeenAskedtoShiftUnsignedData = false;
            ConvertUnsignedData = false;
        }

        /// <summary>
        /// Raw files all become new captures, except one whose name a capture of the project or an
        /// earlier file of the list already has; those are logged and left out.
        /// </summary>
        public void RefreshRawFileSummary()
        {
            FilesToBeUpdated = new List<ImportFile>();
            FilesToBeAdded = new List<ImportFile>();
            foreach (var importFile in ImportFileList)
            {
                if (IsInProject(importFile))
                {
                    LogManager.Error($"{Resources.LogTagImport} '{importFile.FileName}' already exists in the project");
                }
                else if (FilesToBeAdded.Any(f => HaveSameName(f, importFile)))
                {
                    LogManager.Error($"{Resources.LogTagImport} '{importFile.FileName}' has the same name as another file being imported");
                }
                else
                {
                    FilesToBeAdded.Add(importFile);
                }
            }

            OnFilesChanged();
        }

        /// <summary>
        /// A DAI entry of a capture in the project updates it; one whose data file lies beside the
        /// DAI file becomes a new capture, which turns on the sensor data import; others are
        /// logged and left out.
        /// </summary>
        public void RefreshDaiFileSummary()
        {
            FilesToBeUpdated = new List<ImportFile>();
            FilesToBeAdded = new List<ImportFile>();
            foreach (var importFile in ImportFileList)
            {
                if (IsInProject(importFile))
                {
                    FilesToBeUpdated.Add(importFile);
                }
                else if (File.Exists(importFile.FilePath))
                {
                    FilesToBeAdded.Add(importFile);
                }
                else
                {
                    LogManager.Error($"{Resources.LogTagImport} '{importFile.FileName}' is not in the project and its data file was not found");
                }
            }

            ImportSensorData = FilesToBeAdded.Count > 0;
            OnFilesChanged();
        }

        /// <summary>
        /// Reads the columns of the first file to be added that has any (a CSV header after the
        /// skipped lines, or the sensor columns of a device file), then selects the columns and
        /// the index column saved for the project and maps them onto its schema.
        /// </summary>
        public void SelectBaseFile()
        {
            IsAudioFile = true;
            var columnNames = new List<string>();
            foreach (var importFile in FilesToBeAdded)
            {
                try
                {
                    var extension = Path.GetExtension(importFile.FilePath);
                    if (extension.Equals(Resources.ExtensionCsv, StringComparison.OrdinalIgnoreCase))
                    {
                        columnNames = File.ReadLines(importFile.FilePath).Skip(SkipLines).First().Split(',').Select(c => c.Trim()).ToList();
                    }
                    else if (extension.Equals(Resources.ExtensionQlsm, StringComparison.OrdinalIgnoreCase))
                    {
                        // A device file becomes a CSV that starts with the sequence column.
                        var qlsmFile = new QlsmDataFile(importFile.FilePath);
                        if (qlsmFile.FileHeader != null && !qlsmFile.HasAudioData)
                        {
                            columnNames = qlsmFile.FileHeader.FileHeaderData.Sensors.SelectMany(s => s.ColumnNames).Prepend(Resources.ServerTimeColumn).ToList();
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.Error($"{Resources.LogTagImport} '{importFile.FileName}' columns could not be read. {e.Message}");
                }

                if (columnNames.Count > 0)
                {
                    IsAudioFile = false;
                    break;
                }
            }

            FileColumns = columnNames.Select((name, i) => new FileColumn { ColumnIndex = i, ColumnName = name, RenameColumn = name }).ToList();

            foreach (var setting in ProjectImportColumnSettings)
            {
                var column = FindColumn(setting);
                if (column != null)
                {
                    column.IsSelected = true;
                    column.IsMapped = true;
                    column.RenameColumn = setting.MappedColumnHeader;
                }
            }

            SelectedIndexColumn = IndexColumnSetting == null ? null : FindColumn(IndexColumnSetting);
            UseIndexColumn = SelectedIndexColumn != null;

            SetupMapping();
        }

        /// <summary>
        /// One mapping per project schema column, set to the file column saved for it or else to
        /// the file column of the same name. Mappings made by name alone are not saved yet.
        /// </summary>
        public void SetupMapping()
        {
            ProjectSchemaMappings.Clear();
            foreach (var schemaColumnName in ProjectExplorerSupport.Model.CurrentProject?.ProjectSchema ?? new List<string>())
            {
                var setting = ProjectImportColumnSettings.FirstOrDefault(s => s.MappedColumnHeader == schemaColumnName);
                var column = setting != null ? FindColumn(setting) : FileColumnsNoIndex.FirstOrDefault(c => c.ColumnName == schemaColumnName);
                ProjectSchemaMappings.Add(new SchemaColumnMapping(schemaColumnName, column));
            }

            ColumnsNeedSaving = !IsAudioFile && ProjectImportColumnSettings.Count == 0 && ProjectSchemaMappings.Count > 0;
        }

        /// <summary>
        /// The file column a saved setting names: at its index, or else anywhere by header.
        /// </summary>
        private FileColumn FindColumn(ImportColumnSetting setting)
        {
            return FileColumns.FirstOrDefault(c => c.ColumnIndex == setting.ColumnIndex && c.ColumnName == setting.ColumnHeader)
                   ?? FileColumns.FirstOrDefault(c => c.ColumnName == setting.ColumnHeader);
        }

        /// <summary>
        /// Captures are matched by name without extension, ignoring case, as the import matches
        /// them.
        /// </summary>
        private static bool IsInProject(ImportFile importFile)
        {
            var name = Path.GetFileNameWithoutExtension(importFile.FileName);
            return ProjectExplorerSupport.Model.CaptureFileInfos.Any(c => name.Equals(c.NameNoExtension, StringComparison.OrdinalIgnoreCase));
        }

        private static bool HaveSameName(ImportFile a, ImportFile b)
        {
            return Path.GetFileNameWithoutExtension(a.FileName).Equals(Path.GetFileNameWithoutExtension(b.FileName), StringComparison.OrdinalIgnoreCase);
        }

        private void OnFilesChanged()
        {
            ImportErrorText = null;
            OnPropertyChanged(nameof(FilesToBeAdded));
            OnPropertyChanged(nameof(FilesToBeUpdated));
        }
    }

    /// <summary>
    /// A project schema column and the file column imported into it.
    /// </summary>
    public class SchemaColumnMapping : ObservableContent
    {
        private FileColumn selectedColumn;
        private string errorText;

        public SchemaColumnMapping(string schemaColumnName, FileColumn selectedColumn)
        {
            SchemaColumnName = schemaColumnName;
            this.selectedColumn = selectedColumn;
        }

        public string SchemaColumnName { get; }

        /// <summary>
        /// Choosing another column clears the error and marks the column settings for saving.
        /// </summary>
        public FileColumn SelectedColumn
        {
            get => selectedColumn;
            set
            {
                selectedColumn = value;
                ErrorText = null;
                ImportSupport.ImportModel.ColumnsNeedSaving = true;
                OnPropertyChanged(nameof(SelectedColumn));
            }
        }

        public string ErrorText
        {
            get => errorText;
            set
            {
                errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }
    }
}

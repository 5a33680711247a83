using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Windows;
using DataStudio.BusinessAccess;
using DataStudio.Collections;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Controls;
using DataStudio.Dialogs;
using DataStudio.Dialogs.MessageBoxDialog;
using DataStudio.Dialogs.MessageBoxDialog.Enumerations;
using DataStudio.Dialogs.SelectionDialog;
using DataStudio.Dialogs.SelectionDialog.Enumerations;
using DataStudio.Dialogs.StorageFormatDialog;
using DataStudio.Dialogs.StorageFormatDialog.Enumerations;
using DataStudio.Common.JsonFactory;
using DataStudio.Common.Model;
using DataStudio.Common.TaskExtensions;
using DataStudio.Dialogs.AddLabelDialog;
using DataStudio.Dialogs.OverwriteFileMetadataDialog;
using DataStudio.Dialogs.OverwriteFileMetadataDialog.Enumerations;
using DataStudio.Support.DataSource;
using DataStudio.Support.DataSource.JsonConfigs;
using DataStudio.Common.Signals;
using DataStudio.Common.Signals.Services;
using DataStudio.Common.Commands;
using DataStudio.DataAccess.Cloud.CloudEntities;
using DataStudio.DataAccess.Cloud.CloudEntities.DataUploadEntities;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.DataAccess.DataTransferObjects.DataImportInterface;
using DataStudio.DataAccess.DataTransferObjects.DataImportInterface.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.DataUploadLibrary;
using DataStudio.DataAccess.DataTransferObjects.DataUploadLibraryInterface;
using DataStudio.DataAccess.Local;
using DataStudio.Models;
using DataStudio.Models.CaptureDetail;
using DataStudio.Models.ProjectExplorer;
using DataStudio.Models.UploadSettings;
using DataStudio.Pages.CaptureData;
using DataStudio.Properties;
using DataStudio.Sources;
using ErrorDetailDialog = DataStudio.Dialogs.UploadValidationErrorDialog.ErrorDetailDialog;
using Microsoft.Extensions.DependencyInjection;
using NAudio.CoreAudioApi;
using WavValidator;

namespace DataStudio.Support
{
    public partial class ImportSupport
    {
    }
}

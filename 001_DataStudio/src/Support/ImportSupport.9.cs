using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Windows;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Controls;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.DataAccess.Local;
using DataStudio.Models;
using DataStudio.Models.ProjectExplorer;
using DataStudio.Properties;
using Microsoft.Extensions.DependencyInjection;
using NAudio.CoreAudioApi;
using WavValidator;

namespace DataStudio.Support
{
    public partial class ImportSupport
    {
    }
}

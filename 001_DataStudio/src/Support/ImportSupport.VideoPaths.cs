using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;
using DataStudio.DataAccess.DataTransferObjects.Metadata;
using DataStudio.Properties;

namespace DataStudio.Support
{
    public partial class ImportSupport
    {
        /// <summary>
        /// Links the videos of an import file to the capture. Each video path is resolved as the
        /// import's VideoPathType says (absolute, or relative to the project file or to the DAI
        /// file) and stored relative to the project, as the video manager stores it. A video that
        /// is already linked is skipped; one that is not found is logged and left out. Returns
        /// false if any video was not found.
        /// </summary>
        public static bool ProcessVideoPaths(ImportFile importFile, Capture capture)
        {
            var isValid = true;
            var videoConfigurations = capture.VideoConfigurations ?? new List<VideoInfo>();

            foreach (var importVideo in importFile.Videos)
            {
                string basePath;
                switch (ImportModel.VideoPathType)
                {
                    case VideoPathType.RelativeToDai:
                        basePath = Path.GetDirectoryName(ImportModel.DaiFileLocation);
                        break;
                    case VideoPathType.RelativeToProject:
                        basePath = Path.GetDirectoryName(ProjectExplorerSupport.Model.CurrentProjectFilePath);
                        break;
                    default:
                        basePath = "";
                        break;
                }

                // Combine keeps a rooted path as it is, so an absolute path stays absolute
                // whatever the type.
                var videoFilePath = Path.GetFullPath(Path.Combine(basePath, importVideo.VideoPath));
                if (!File.Exists(videoFilePath))
                {
                    LogManager.Error(Resources.LogTagImport + " '" + capture.NameWithExtension + "' - video not found: '" + videoFilePath + "'");
                    isValid = false;
                    continue;
                }

                if (videoConfigurations.Any(v => videoFilePath.Equals(v.AbsoluteFilePath)))
                {
                    continue;
                }

                videoConfigurations.Add(new VideoInfo
                {
                    FilePath = ObjectHelper.MakeRelativePath(ProjectExplorerSupport.Model.CurrentProjectFilePath, videoFilePath),
                    AbsoluteFilePath = videoFilePath,
                    TrimSensorStart = capture.TrimSensorStart.GetValueOrDefault(),
                    TrimSensorEnd = capture.TrimSensorEnd.GetValueOrDefault(),
                    TrimVideoStart = 0,
                    TrimVideoEnd = 1
                });
            }

            capture.VideoConfigurations = videoConfigurations;
            return isValid;
        }
    }
}

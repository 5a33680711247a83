using System;
using System.IO;

namespace DataStudio.Common.Utilities
{
    /// <summary>
    /// A file under the temporary folder that is deleted on Dispose.
    /// </summary>
    public class DisposableTempFile : IDisposable
    {
        private readonly string directoryPath;

        /// <summary>
        /// An empty file with a generated name.
        /// </summary>
        public DisposableTempFile()
        {
            FilePath = Path.GetTempFileName();
        }

        /// <summary>
        /// A file named name plus the extension of type (for example "walk.qlsm"), unless name
        /// already ends with it, in a folder of its own so that files of the same name do not meet.
        /// The file itself is not created.
        /// </summary>
        public DisposableTempFile(string name, Enumerations.FileType type)
        {
            directoryPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directoryPath);
            string extension = "." + type.ToString().ToLowerInvariant();
            FilePath = Path.Combine(directoryPath, name.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? name : name + extension);
        }

        public string FilePath { get; }

        public void Dispose()
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }

            if (directoryPath != null && Directory.Exists(directoryPath))
            {
                Directory.Delete(directoryPath, true);
            }
        }
    }
}

using System;
using System.IO;

namespace DataStudio.Common.Utilities
{
    public class EmbeddedResource
    {
        /// <summary>
        /// the path to the file that has been embedded into DS
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// the full path to the resource under the application's base directory
        /// </summary>
        public string ResourcePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FilePath);
    }
}

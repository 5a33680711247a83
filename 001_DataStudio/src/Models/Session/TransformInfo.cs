/*
 * Describes a transform over several input columns and derives its display strings from them. Both
 * strings are recomputed from InputColumns on every read.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.Segments;
using DataStudio.Models.LabelExplorer.Segments;
using DataStudio.Support;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace DataStudio.Models.Session
{
    public class TransformInfo
    {
        /// <summary>
        /// Columns are sorted before joining, so ["z", "x"] gives "x, z" whatever the input order.
        /// </summary>
        public string InputColumnString => string.Join(", ", InputColumns.OrderBy(s => s));
        public string Type { get; set; }
        public string TransformName
        {
            get
            {
                var transformName = $"Magnitude ({InputColumnString})";
                // Longer names keep their first 60 characters plus "...", so the result is at most
                // 63 characters long.
                if (transformName.Length > 60)
                {
                    transformName = transformName.Substring(0, 60) + "...";
                }

                return transformName;
            }
        }
        public List<string> InputColumns { get; set; } = new List<string>();
    }
}

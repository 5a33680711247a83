/*
 * Decodes a device version reply into its text, a collection-support flag and a month-and-year
 * date. Parse skips the first byte, decodes the rest as UTF-8 with trailing NULs removed, and sets
 * Updated even when no date can be built.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BitConverter;


namespace DataStudio.Models.Capture.PluginHelpers.DeviceCommandProtocol
{
    public class DeviceCommandVersionMessage
    {
        readonly List<String> monthNames = new List<String> { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };

        public bool Updated { get; set; }
        public string VersionString { get; set; }
        public bool SupportsCollection { get; set; }

        public DateTime VersionDate { get; set; }

        public void Parse(byte[] rxData)
        {
            VersionString = Encoding.UTF8.GetString(rxData, 1, rxData.Length - 1).TrimEnd(new char[] { '\0' });
            SupportsCollection = VersionString.StartsWith("C") || VersionString.StartsWith("B");
            // The date part starts at the third character; for the text "mar-<year>", "mar" maps
            // to month 3.
            String[] dateSplit = VersionString.Substring(2).Split('-');
            int month = monthNames.IndexOf(dateSplit[0].Substring(0, 3).ToLower()) + 1;

            try
            {
                // A month name that is not in the list gives IndexOf -1 and so month 0, which
                // throws; the exception is caught and VersionDate keeps its earlier value.
                VersionDate = new DateTime(Int32.Parse(dateSplit[1]), month, 1);
            }
            catch (ArgumentOutOfRangeException)
            {                
            }
            
            Updated = true;
        }
    }
}

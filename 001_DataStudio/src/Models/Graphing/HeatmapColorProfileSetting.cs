/*
 * Pairs a heatmap color profile with the gradient stops that SpectrogramSettingsSupport builds for
 * it and a sort position, computed once in the constructor.
 */
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Support;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace DataStudio.Models.Graphing
{
    public class HeatmapColorProfileSetting
    {
        /// <summary>
        /// The properties are settable, but changing HeatmapColorProfile afterwards does not
        /// recompute the stops or the order.
        /// </summary>
        public HeatmapColorProfileSetting(HeatmapColorProfile heatmapColorProfile)
        {
            HeatmapColorProfile = heatmapColorProfile;
            HeatmapGradiantStopCollection = SpectrogramSettingsSupport.GetHeatmapGradientStopCollection(heatmapColorProfile);
            OrderNumber = GetOrderNumber(heatmapColorProfile);
        }

        public HeatmapColorProfile HeatmapColorProfile { get; set; }

        public ObservableCollection<GradientStop> HeatmapGradiantStopCollection { get; set; }

        public int OrderNumber { get; set; }

        /// <summary>
        /// Gives a fixed display order from 1 to 5. Any other profile gets 0, which puts it ahead
        /// of the listed ones in an ascending sort.
        /// </summary>
        private int GetOrderNumber(HeatmapColorProfile heatmapColorProfile)
        {
            switch(heatmapColorProfile)
            {
                case HeatmapColorProfile.Volcano:
                    return 1;
                case HeatmapColorProfile.Amber:
                    return 2;
                case HeatmapColorProfile.Ocean:
                    return 3;
                case HeatmapColorProfile.Sky:
                    return 4;
                case HeatmapColorProfile.Rainbow:
                    return 5;
            }

            return 0;
        }
    }
}

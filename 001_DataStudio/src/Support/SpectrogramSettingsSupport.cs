using DataStudio.Common.Utilities.Enumerations;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace DataStudio.Support
{
    /// <summary>
    /// Colours of the spectrogram heatmaps: the gradient of each colour profile, from the lowest to
    /// the highest dB, and the time series colour that stands out on it.
    /// </summary>
    public static class SpectrogramSettingsSupport
    {
        private static readonly Dictionary<HeatmapColorProfile, Color[]> GradientColors = new Dictionary<HeatmapColorProfile, Color[]>
        {
            { HeatmapColorProfile.Volcano, new[] { Colors.Black, Colors.DarkRed, Colors.Red, Colors.Orange, Colors.Yellow, Colors.White } },
            { HeatmapColorProfile.Amber, new[] { Colors.Black, Color.FromRgb(0x5C, 0x33, 0x00), Color.FromRgb(0xFF, 0xBF, 0x00), Colors.White } },
            { HeatmapColorProfile.Ocean, new[] { Colors.Black, Colors.Navy, Colors.Teal, Colors.Cyan, Colors.White } },
            { HeatmapColorProfile.Sky, new[] { Colors.White, Colors.LightSkyBlue, Colors.DeepSkyBlue, Colors.Blue, Colors.MidnightBlue } },
            { HeatmapColorProfile.Rainbow, new[] { Colors.Blue, Colors.Cyan, Colors.Lime, Colors.Yellow, Colors.Red } },
        };

        private static readonly Dictionary<HeatmapColorProfile, Color> TimeSeriesColors = new Dictionary<HeatmapColorProfile, Color>
        {
            { HeatmapColorProfile.Volcano, Colors.Cyan },
            { HeatmapColorProfile.Amber, Colors.DodgerBlue },
            { HeatmapColorProfile.Ocean, Colors.Orange },
            { HeatmapColorProfile.Sky, Colors.Red },
            { HeatmapColorProfile.Rainbow, Colors.White },
        };

        /// <summary>
        /// The time series colours of all profiles; a track still showing one of them takes the
        /// colour of a newly chosen profile.
        /// </summary>
        public static readonly List<Color> DefaultColors = TimeSeriesColors.Values.ToList();

        public static Color GetDefaultTimeSeriesColor(HeatmapColorProfile heatmapColorProfile)
        {
            return TimeSeriesColors[heatmapColorProfile];
        }

        /// <summary>
        /// The profile's colours spread evenly from offset 0 to 1.
        /// </summary>
        public static ObservableCollection<GradientStop> GetHeatmapGradientStopCollection(HeatmapColorProfile heatmapColorProfile)
        {
            var colors = GradientColors[heatmapColorProfile];
            return new ObservableCollection<GradientStop>(colors.Select((c, i) => new GradientStop(c, (double)i / (colors.Length - 1))));
        }
    }
}

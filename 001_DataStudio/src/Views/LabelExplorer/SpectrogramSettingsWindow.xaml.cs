using System.Linq;
using System.Windows;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using DataStudio.Support;

namespace DataStudio.Views.LabelExplorer
{
    public partial class SpectrogramSettingsWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        private readonly SpectrogramSettingsModel model;

        /// <summary>
        /// The settings are edited on the track itself. Done computes the spectrogram again and
        /// puts the track at trackIndex; a new track also resets the track heights.
        /// </summary>
        public SpectrogramSettingsWindow(int trackIndex, GraphTrackModel track, bool isNewTrack)
        {
            model = new SpectrogramSettingsModel
            {
                Index = trackIndex,
                IsNewTrack = isNewTrack,
                GraphTrackModel = track
            };
            model.LoadTextNumbers(track);
            model.HeatmapColorProfileSetting = model.HeatmapColorProfileSettings.First(h => h.HeatmapColorProfile == track.HeatmapColorProfile);
            this.DataContext = model;
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            GraphTrackModel track = model.GraphTrackModel;
            // The track keeps typed limits outside 0 to half the sample rate without showing them.
            if (track.IsYAxisLockedSpectrogram && !track.ValidateSpectrogramRange())
            {
                LogManager.InfoToast($"The Y-Axis range must be between 0 and {track.MaxSpectrogramYAxisValue}");
                return;
            }

            GraphSupport.AddSpectrogramTrack(model.Index, track, model.IsNewTrack);
            Close();
        }
    }
}

using System.Linq;
using System.Windows;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;

namespace DataStudio.Views.LabelExplorer
{
    public partial class ColumnSelectWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        private readonly int trackIndex;
        private readonly GraphTrackModel track;
        private readonly bool isNewTrack;

        /// <summary>
        /// Lists the sensor columns with the track's own columns ticked. A new track is put into the
        /// graph at trackIndex only once its columns are chosen.
        /// </summary>
        public ColumnSelectWindow(int trackIndex, GraphTrackModel track, bool isNewTrack)
        {
            this.trackIndex = trackIndex;
            this.track = track;
            this.isNewTrack = isNewTrack;
            ColumnSelectSupport.LoadAvailableColumns(track);
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            if (!ColumnSelectSupport.RunValidationRules(track))
            {
                return;
            }

            var selectedColumns = ColumnSelectSupport.Model.AvailableColumns.Where(c => c.IsSelected).ToList();
            Close();

            if (!track.IsSpectrogramTrack)
            {
                GraphSupport.UpdateTimeSeriesColumns(track, selectedColumns, false);
                if (isNewTrack)
                {
                    GraphSupport.AddTimeSeriesTrack(trackIndex, track);
                }
                return;
            }

            // The spectrogram is computed from its column; a new track first gets its transform
            // settings, and that window adds it.
            GraphSupport.UpdateSpectrogramColumns(track, selectedColumns);
            if (isNewTrack)
            {
                await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new SpectrogramSettingsWindow(trackIndex, track, true), ChildWindowManager.OverlayFillBehavior.FullWindow);
            }
            else
            {
                GraphSupport.AddSpectrogramTrack(trackIndex, track, false);
            }
        }
    }
}

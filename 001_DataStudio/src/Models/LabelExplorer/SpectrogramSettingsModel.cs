/*
 * Backs an editor for the settings of one spectrogram graph track. Text fields are parsed and
 * pushed into a GraphTrackModel. The constructor builds one color profile setting per
 * HeatmapColorProfile value, sorted by OrderNumber. LoadTextNumbers fills the text fields from a
 * track model. Each text setter then keeps whatever was typed and writes to the track only when
 * the text parses to a different number. GraphTrackModel must be assigned before any setter runs,
 * because every setter reads it.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.Graphing;
using DataStudio.Support;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xceed.Wpf.Toolkit;

namespace DataStudio.Models.LabelExplorer
{
    public class SpectrogramSettingsModel : ObservableContent
    {
        public SpectrogramSettingsModel()
        {
            List<HeatmapColorProfileSetting> heatmapColorProfileSettingsTemp = new List<HeatmapColorProfileSetting>();
            // Enumerates every enum value. The list order then comes from OrderNumber, not from
            // the enum declaration.
            foreach (HeatmapColorProfile profile in System.Enum.GetValues(typeof(HeatmapColorProfile)).Cast<HeatmapColorProfile>())
            {
                heatmapColorProfileSettingsTemp.Add(new HeatmapColorProfileSetting(profile));
            }
            HeatmapColorProfileSettings = heatmapColorProfileSettingsTemp.OrderBy(h => h.OrderNumber).ToList();
        }

        /// <summary>
        /// The constructor always replaces this initial empty list.
        /// </summary>
        public List<HeatmapColorProfileSetting> HeatmapColorProfileSettings { get; set; } = new List<HeatmapColorProfileSetting>();
        /// <summary>
        /// Powers of two from 2^3 up to 2^15.
        /// </summary>
        public List<int> AvailableWindowSizes { get; set; } = new List<int>() { 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096, 8192, 16384, 32768 };
        /// <summary>
        /// Holds the same collection instance as EditLabelValueColorSupport.Model, so changes show
        /// in both places.
        /// </summary>
        public ObservableCollection<ColorItem> StandardColors { get; set; } = EditLabelValueColorSupport.Model.StandardColors;
        public ObservableCollection<ColorItem> RecentColors { get; set; } = new ObservableCollection<ColorItem>();
        public int Index { get; set; }

        public bool IsNewTrack { get; set; }

        private GraphTrackModel graphTrackModel;
        public GraphTrackModel GraphTrackModel
        {
            get
            {
                return graphTrackModel;
            }
            // No change notification is raised, so the track should be set before the view reads
            // from it.
            set
            {
                graphTrackModel = value;
            }
        }

        private HeatmapColorProfileSetting heatmapColorProfileSetting;
        public HeatmapColorProfileSetting HeatmapColorProfileSetting
        {
            get
            {
                return heatmapColorProfileSetting;
            }
            set
            {
                heatmapColorProfileSetting = value;
                GraphTrackModel.HeatmapColorProfile = HeatmapColorProfileSetting.HeatmapColorProfile;
                // The time-series color is replaced only when it is still one of the defaults. A
                // color the user picked is kept when the profile changes.
                if (SpectrogramSettingsSupport.DefaultColors.Contains(GraphTrackModel.TimeSeriesColor))
                {
                    GraphTrackModel.TimeSeriesColor = SpectrogramSettingsSupport.GetDefaultTimeSeriesColor(HeatmapColorProfileSetting.HeatmapColorProfile);
                }
                OnPropertyChanged("HeatmapColorProfileSetting");
            }
        }

        private string overlapPercent;
        private string yAxisMinimumSpectrogram;
        private string yAxisMaximumSpectrogram;
        private string yAxisMinimumTimeSeries;
        private string yAxisMaximumTimeSeries;
        private string dbColorMinimum;
        private string dbColorMaximum;

        /// <summary>
        /// Writes the backing fields directly. Nothing is parsed, nothing is written back to the
        /// model and no change is announced, so views see the text only if they read it after this
        /// call.
        /// </summary>
        public void LoadTextNumbers(GraphTrackModel model)
        {
            overlapPercent = model.OverlapPercent.ToString();
            yAxisMinimumSpectrogram = model.YAxisMinimumSpectrogram.ToString();
            yAxisMaximumSpectrogram = model.YAxisMaximumSpectrogram.ToString();
            yAxisMinimumTimeSeries = model.YAxisMinimumTimeSeries.ToString();
            yAxisMaximumTimeSeries = model.YAxisMaximumTimeSeries.ToString();
            dbColorMinimum = model.DbColorMinimum.ToString();
            dbColorMaximum = model.DbColorMaximum.ToString();
        }

        public string OverlapPercent
        {
            get
            {
                return overlapPercent;
            }
            set
            {
                // The raw text is stored even when it does not parse, so the field keeps what was
                // typed. For example, "12a" stays in the box while the track keeps its previous
                // number. Unlike the apply-labels model, no 0–100 range check is applied.
                overlapPercent = value;
                bool result = double.TryParse(overlapPercent, out double percent);
                // The comparison skips writing a value the track already has. For example, "50.0"
                // against a track value of 50 writes nothing.
                if (result && percent != GraphTrackModel.OverlapPercent)
                {
                    GraphTrackModel.OverlapPercent = percent;
                }
                OnPropertyChanged("OverlapPercent");
            }
        }

        public string YAxisMinimumSpectrogram
        {
            get
            {
                return yAxisMinimumSpectrogram;
            }
            set
            {
                // Same parse-and-push pattern as OverlapPercent. No check keeps this value below
                // YAxisMaximumSpectrogram.
                yAxisMinimumSpectrogram = value;
                bool result = double.TryParse(yAxisMinimumSpectrogram, out double num);
                if (result && num != GraphTrackModel.YAxisMinimumSpectrogram)
                {
                    GraphTrackModel.YAxisMinimumSpectrogram = num;
                }
                OnPropertyChanged("YAxisMinimumSpectrogram");
            }
        }

        public string YAxisMaximumSpectrogram
        {
            get
            {
                return yAxisMaximumSpectrogram;
            }
            set
            {
                // Parsed and pushed like the minimum. An unparsable entry leaves the track's
                // maximum unchanged.
                yAxisMaximumSpectrogram = value;
                bool result = double.TryParse(yAxisMaximumSpectrogram, out double num);
                if (result && num != GraphTrackModel.YAxisMaximumSpectrogram)
                {
                    GraphTrackModel.YAxisMaximumSpectrogram = num;
                }
                OnPropertyChanged("YAxisMaximumSpectrogram");
            }
        }

        public string YAxisMinimumTimeSeries
        {
            get
            {
                return yAxisMinimumTimeSeries;
            }
            set
            {
                // Applies to the time-series axis of the same track, using the same parse and
                // compare steps.
                yAxisMinimumTimeSeries = value;
                bool result = double.TryParse(yAxisMinimumTimeSeries, out double num);
                if (result && num != GraphTrackModel.YAxisMinimumTimeSeries)
                {
                    GraphTrackModel.YAxisMinimumTimeSeries = num;
                }
                OnPropertyChanged("YAxisMinimumTimeSeries");
            }
        }

        public string YAxisMaximumTimeSeries
        {
            get
            {
                return yAxisMaximumTimeSeries;
            }
            set
            {
                // A number equal to the track's current maximum is stored as text only.
                yAxisMaximumTimeSeries = value;
                bool result = double.TryParse(yAxisMaximumTimeSeries, out double num);
                if (result && num != GraphTrackModel.YAxisMaximumTimeSeries)
                {
                    GraphTrackModel.YAxisMaximumTimeSeries = num;
                }
                OnPropertyChanged("YAxisMaximumTimeSeries");
            }
        }

        public string DbColorMinimum
        {
            get
            {
                return dbColorMinimum;
            }
            set
            {
                // Sets the lower end of the color scale. Invalid text is kept for display but not
                // applied.
                dbColorMinimum = value;
                bool result = double.TryParse(dbColorMinimum, out double num);
                if (result && num != GraphTrackModel.DbColorMinimum)
                {
                    GraphTrackModel.DbColorMinimum = num;
                }
                OnPropertyChanged("DbColorMinimum");
            }
        }

        public string DbColorMaximum
        {
            get
            {
                return dbColorMaximum;
            }
            set
            {
                // Sets the upper end of the color scale. No check keeps it above DbColorMinimum.
                dbColorMaximum = value;
                bool result = double.TryParse(dbColorMaximum, out double num);
                if (result && num != GraphTrackModel.DbColorMaximum)
                {
                    GraphTrackModel.DbColorMaximum = num;
                }
                OnPropertyChanged("DbColorMaximum");
            }
        }
    }
}

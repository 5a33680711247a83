/*
 * Holds the state of one live capture chart and raises change notifications so bound views
 * refresh. Series, graph name, height and annotations are stored here. The Y-axis range is not
 * stored here: it is read from the shared CaptureDataSupport.Model. Because of that, YAxisChanged
 * must be called after the shared range changes, or listeners keep showing the old range.
 */
using DataStudio.Common.Utilities;
using DataStudio.Support;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Collections.ObjectModel;
using SciChart.Charting.Visuals.Annotations;

namespace DataStudio.Models.Capture
{
    public class CaptureGraphModel : ObservableContent
    {
        #region Members

        private string liveGraphName;
        private double heightPerGraph;
        private AnnotationCollection liveAnnotations;

        #endregion
        
        #region Properties

        public ObservableCollection<IRenderableSeries> RenderableSeriesCollection
        {
            get => renderableSeriesCollection;
            set
            {
                renderableSeriesCollection = value;
                OnPropertyChanged(nameof(RenderableSeriesCollection));
            }
        }

        public string LiveGraphName
        {
            get => liveGraphName;
            set
            {
                // Setting the same name again raises no notification.
                if (liveGraphName == value) return;
                liveGraphName = value;
                OnPropertyChanged(nameof(LiveGraphName));
            }
        }

        /// <summary>
        /// Computed on every read from the shared model, so this property never raises a
        /// notification of its own.
        /// </summary>
        public SciChart.Data.Model.Range<double> YAxisVisibleRange => CaptureDataSupport.Model.YAxisVisisbleRange;

        public void YAxisChanged()
        {
            OnPropertyChanged("YAxisVisibleRange");
        }
        
        public double HeightPerGraph
        {
            get => heightPerGraph;
            set
            {
                if (heightPerGraph == value) return;
                heightPerGraph = value;
                OnPropertyChanged(nameof(HeightPerGraph));
            }
        }

        public AnnotationCollection LiveAnnotations
        {
            // Created on first read so the getter never returns null, but that lazy creation
            // raises no PropertyChanged.
            get => liveAnnotations ?? (liveAnnotations = new AnnotationCollection());
            set
            {
                // object.Equals handles null on either side, so clearing or first assigning the
                // collection does not throw.
                if (object.Equals(liveAnnotations, value)) return;
                liveAnnotations = value;
                OnPropertyChanged(nameof(LiveAnnotations));
            }
        }

        #endregion
        
        #region Private backing Members

        /// <summary>
        /// Initialized here so RenderableSeriesCollection is non-null before anything assigns it.
        /// </summary>
        private ObservableCollection<IRenderableSeries> renderableSeriesCollection = new ObservableCollection<IRenderableSeries>();

        #endregion
    }
}

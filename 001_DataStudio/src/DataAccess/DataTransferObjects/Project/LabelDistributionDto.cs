/*
 * Holds one label value with how many times it occurs and the percentage it makes up. Only
 * replacing LabelValue raises a change notice. The count and percent raise none.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;

#pragma warning disable 1591

namespace DataStudio.DataAccess.DataTransferObjects.Project
{
    public class LabelDistributionDto : ObservableContent
    {
        private LabelValue _labelValue;
        public LabelValue LabelValue
        {
            get => _labelValue;
            set
            {
                _labelValue = value;
                OnPropertyChanged("LabelValue");
            }
        }
        
        public int LabelDistributionCount { get; set; }
        public double LabelDistributionPercent { get; set; }
    }
}

/*
 * Holds label distribution totals for the primary and secondary sessions and which session is
 * selected. Two loading flags combine to drive a single busy flag. Each setter stores its value
 * and raises a change notification.
 */
using DataStudio.Common.Utilities;

namespace DataStudio.Models.ProjectExplorer
{
    public class LabelDistributionModel : ObservableContent
    {
        public LabelDistributionModel()
        {
        }

        /// <summary>
        /// The notification string matches this property's name exactly, including the lower-case
        /// "l", which bindings need in order to update.
        /// </summary>
        public LabelDistributionTotalDto PrimarySessionlabelDistribution
        {
            get
            {
                return primarySessionlabelDistribution;
            }
            set
            {
                primarySessionlabelDistribution = value;
                OnPropertyChanged("PrimarySessionlabelDistribution");
            }
        }

        public LabelDistributionTotalDto SecondarySessionLabelDistribution
        {
            get
            {
                return secondarySessionLabelDistribution;
            }
            set
            {
                secondarySessionLabelDistribution = value;
                OnPropertyChanged("SecondarySessionLabelDistribution");
            }
        }

        public bool IsSecondarySessionSelected
        {
            get
            {
                return isSecondarySessionSelected;
            }
            set
            {
                isSecondarySessionSelected = value;
                OnPropertyChanged("IsSecondarySessionSelected");
            }
        }

        /// <summary>
        /// Notifies under IsLoadingLabelDistribution rather than its own name, so a view bound to
        /// the combined flag re-reads it. A binding to IsLoadingPrimarySession itself is not
        /// notified. The secondary setter works the same way.
        /// </summary>
        public bool IsLoadingPrimarySession
        {
            get
            {
                return isLoadingPrimarySession;
            }
            set
            {
                isLoadingPrimarySession = value;
                OnPropertyChanged("IsLoadingLabelDistribution");
            }
        }

        public bool IsLoadingSecondarySession
        {
            get
            {
                return isLoadingSecondarySession;
            }
            set
            {
                isLoadingSecondarySession = value;
                OnPropertyChanged("IsLoadingLabelDistribution");
            }
        }

        public bool IsLoadingLabelDistribution
        {
            get
            {
                // True while either session is still loading, and false only when both have
                // finished.
                return (IsLoadingPrimarySession || IsLoadingSecondarySession) ? true : false;
            }
        }

        private LabelDistributionTotalDto primarySessionlabelDistribution;

        private LabelDistributionTotalDto secondarySessionLabelDistribution;
               
        /// <summary>
        /// The flags start false, and both distributions stay null until assigned.
        /// </summary>
        private bool isSecondarySessionSelected = false;

        private bool isLoadingPrimarySession = false;

        private bool isLoadingSecondarySession = false;

    }
}

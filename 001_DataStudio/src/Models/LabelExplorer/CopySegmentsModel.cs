/*
 * Holds the inputs for a copy between two sessions: the source and target Session plus lists of
 * Capture and CaptureLabelValue items. Both lists start empty rather than null. The class only
 * stores this state and has no logic of its own.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using System.Collections.Generic;

namespace DataStudio.Models.LabelExplorer
{
    using Capture = DataStudio.BusinessAccess.Capture;
    using Session = DataStudio.BusinessAccess.Session;
    public class CopySegmentsModel : ObservableContent
    {
        #region Properties

        public Session SessionToCopyFrom { get; set; }

        public Session SessionToCopyTo { get; set; }

        public List<Capture> Captures { get; set; } = new List<Capture>();

        public List<CaptureLabelValue> CaptureLabelValuesToCopy { get; set; } = new List<CaptureLabelValue>();

        #endregion Properties
    }
}

/*
 * A view model for a list of knowledge packs and the user's selection among them, exposing counts,
 * error flags and session flags for data binding. The computed properties have no backing fields,
 * so the setters for the list, the selection and the message raise change notifications for every
 * property that depends on them. Session data is read from LabelExplorerSupport.Model, which this
 * class does not observe; callers must call RefreshActiveSessions to push changes there to
 * bindings. CopyUuids puts the quoted identifiers of the selected packs on the clipboard.
 */
using System.Linq;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Properties;
using DataStudio.Support;
using System.Collections.Generic;
using DataStudio.BusinessAccess;
using System;

namespace DataStudio.Models.KnowledgePack
{
    using Session = DataStudio.BusinessAccess.Session;
    public class KnowledgePackModel : ObservableContent
    {
        /// <summary>
        /// Full list shown in the grid; it is replaced as a whole rather than changed in place, so
        /// that bindings see a new reference (see RemoveKnowledgePack).
        /// </summary>
        List<BusinessAccess.KnowledgePack> knowledgePackList = new List<BusinessAccess.KnowledgePack>();
        private string textKnowledgePackMessage;
        List<BusinessAccess.KnowledgePack> selectedKnowledgePacks = new List<BusinessAccess.KnowledgePack>();
        private WindowOrigin windowOrigin;

        public KnowledgePackModel(ControlSource controlSource)
        {
            this.ControlSource = controlSource;
        }

        public List<BusinessAccess.KnowledgePack> KnowledgePackList
        {
            get => knowledgePackList;
            // The list count feeds HasKnowledgePackError, HasError and
            // TextTotalSelectedKnowledgePacks, so each is re-raised here; a new property that
            // depends on the list must be added to this setter.
            set
            {
                knowledgePackList = value;
                OnPropertyChanged("KnowledgePackList");
                OnPropertyChanged("HasKnowledgePackError");
                OnPropertyChanged("HasTextMessage");
                OnPropertyChanged("HasError");
                OnPropertyChanged("TextTotalSelectedKnowledgePacks");
            }
        }

        /// <summary>
        /// True only when the list is empty and there is no message: 0 packs with a null message
        /// gives true, while 0 packs with a message gives false.
        /// </summary>
        public bool HasKnowledgePackError => KnowledgePackList.Count == 0 && string.IsNullOrEmpty(TextKnowledgePackMessage);

        public List<BusinessAccess.KnowledgePack> SelectedKnowledgePacks
        {
            get => selectedKnowledgePacks;
            set
            {
                selectedKnowledgePacks = value;
                // A new selection can change which server states are present, so HasCloudOnly and
                // HasLocalAndCloud are re-raised.
                RefreshSelectedKnowledgePackStatus();
                OnPropertyChanged("SelectedKnowledgePacks");
                OnPropertyChanged("TextTotalSelectedKnowledgePacks");
            }
        }

        public void RefreshSelectedKnowledgePackStatus()
        {
            OnPropertyChanged("HasCloudOnly");
            OnPropertyChanged("HasLocalAndCloud");
        }

        /// <summary>
        /// Example: 2 selected out of 1500 gives "2 of 1,500 items selected", and nothing selected
        /// gives "1,500 items"; "N0" adds culture group separators and no decimals.
        /// </summary>
        public string TextTotalSelectedKnowledgePacks
        {
            get
            {
                var totalSelected = SelectedKnowledgePacks.Count();
                var total = KnowledgePackList.Count();
                if (totalSelected > 0)
                {
                    return totalSelected.ToString("N0") + " of " + total.ToString("N0") + " items selected";
                }
                else
                {
                    return total.ToString("N0") + " items";
                }
            }
        }

        public bool HasError
        {
            get
            {
                // Wider than HasKnowledgePackError: true when there is any message, or when the
                // list is empty.
                return !string.IsNullOrEmpty(TextKnowledgePackMessage) || KnowledgePackList.Count == 0;
            }
        }

        public bool HasTextMessage
        {
            get
            {
                return !string.IsNullOrEmpty(TextKnowledgePackMessage);
            }
        }

        public string TextKnowledgePackMessage
        {
            get => textKnowledgePackMessage;
            set
            {
                textKnowledgePackMessage = value;
                OnPropertyChanged("TextKnowledgePackMessage");
                OnPropertyChanged("HasTextMessage");
                OnPropertyChanged("HasError");
                OnPropertyChanged("HasKnowledgePackError");
            }
        }

        public WindowOrigin WindowOrigin
        {
            get => windowOrigin;
            set
            {
                windowOrigin = value;
                OnPropertyChanged("WindowOrigin");
            }
        }

        public Enumerations.ControlSource ControlSource { get; set; }

        public Action SelectKnowledgePackAction { get; set; }

        public bool HasLocalAndCloud
        {
            get => SelectedKnowledgePacks.Any(k => k.ServerState == Enumerations.ServerState.LocalAndCloud);
        }

        public bool HasCloudOnly
        {
            get => SelectedKnowledgePacks.Any(k => k.ServerState == Enumerations.ServerState.CloudOnly);
        }

        public void RemoveKnowledgePack(BusinessAccess.KnowledgePack knowledgePack)
        {
            // Force refresh of DataGrid.
            KnowledgePackList.Remove(knowledgePack);
            // Remove alone changes the same instance and raises nothing; assigning a copy goes
            // through the setter, which also updates the counts text and the error flags.
            KnowledgePackList = new List<BusinessAccess.KnowledgePack>(KnowledgePackList);

            // Remove from selections.
            SelectedKnowledgePacks.Remove(knowledgePack);
        }

        /// <summary>
        /// Selected packs with no uuid, or with Guid.Empty, are skipped. Example: two uuids a and b
        /// give the text "a", "b", each quoted and separated by a comma and a space.
        /// </summary>
        public void CopyUuids()
        {
            // Get all model uuids where model has an uuid.
            var nonEmptyModelUuids = SelectedKnowledgePacks
                                        .Where(c => c.Uuid.HasValue && c.Uuid.Value != Guid.Empty)
                                        .Select(c => $"\"{c.Uuid}\"")
                                        .ToList();

            // Create format uuids for easy post operation. ex. "uuid1", "uuid2", "uuid3"
            string modelUuids = string.Join(", ", nonEmptyModelUuids.ToArray()).Trim();
            System.Windows.Clipboard.SetText(modelUuids);
        }

        public string TabHeader => Resources.TitleModel + "s";

        public string Title => "Select a " + Resources.TitleModel;

        /// <summary>
        /// Read live on every get; the values change only through RefreshActiveSessions
        /// notifications.
        /// </summary>
        public List<Session> ActiveSessions => LabelExplorerSupport.Model.ActiveSessions;

        public bool HasMultipleActiveSessions => LabelExplorerSupport.Model.HasMultipleActiveSessions;

        public bool IsControlGraph => ControlSource == ControlSource.Graph;

        /// <summary>
        /// The run-model options apply only when the control source is Graph; in that case exactly
        /// one of these two flags is true.
        /// </summary>
        public bool ShowRunModelMultipleSessions => IsControlGraph && HasMultipleActiveSessions;

        public bool ShowRunModelSingleSession => IsControlGraph && !HasMultipleActiveSessions;

        public void RefreshActiveSessions()
        {
            OnPropertyChanged("ActiveSessions");
            OnPropertyChanged("HasMultipleActiveSessions");
            OnPropertyChanged("ShowRunModelSingleSession");
            OnPropertyChanged("ShowRunModelMultipleSessions");
            OnPropertyChanged("IsControlGraph");
        }
    }
}

/*
 * Binds one stream input contract to a choice of columns. At construction it copies every column
 * in the session model's AvailableColumnsOfInterest, so each stream keeps its own selection state.
 * A list contract selects many columns through their IsSelected flags, and a single contract
 * selects one through SelectedColumnOfInterest. Choosing the add-new entry opens the preprocess
 * transform window, and AddColumnOfInterest keeps that entry at the end.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.Support;
using System.Collections.ObjectModel;
using System.Linq;

namespace DataStudio.Models.Session
{
    public class StreamModel: ObservableContent
    {
        public StreamModel(ContractParameterDao inputContract)
        {
            ContractParameterDao = inputContract;
            // string.Equals is ordinal, so only the exact lowercase text "list" marks the contract
            // as a list.
            IsList = inputContract.Type.Equals("list");
            InputContractName = inputContract.Name;
            InputContractDisplayName = inputContract.DisplayName ?? inputContract.Name ?? "";

            var deisplayNameSuffix = string.IsNullOrEmpty(inputContract.Description) ? string.Empty : $" ({inputContract.Description})";
            InputContractControlText = $"{InputContractDisplayName}{deisplayNameSuffix}:";

            var availableColumnsOfInterest = new ObservableCollection<ColumnOfInterest>();
            foreach (var c in SessionSupport.Model.AvailableColumnsOfInterest)
            {
                // Copies are shallow: streams share TransformInfo objects but not selection flags.
                availableColumnsOfInterest.Add(c.Copy());
            }
            AvailableColumnsOfInterest = availableColumnsOfInterest;
        }
        
        public ObservableCollection<ColumnOfInterest> AvailableColumnsOfInterest { get; set; } = new ObservableCollection<ColumnOfInterest>();
        public ContractParameterDao ContractParameterDao { get; set; }
        
        public string InputContractName { get; set; }
        public string InputContractDisplayName { get; set; }
        public string InputContractControlText { get; set; }
        
        private ColumnOfInterest selectedColumnOfInterest = null;
        public bool IsList { get; set; }
        public ColumnOfInterest SelectedColumnOfInterest
        {
            get => selectedColumnOfInterest;
            set
            {
                selectedColumnOfInterest = value;
                OnPropertyChanged("SelectedColumnOfInterest");
                // The change flag and contract refresh run even when the selection is cleared to
                // null; only the add-new check is skipped then.
                SessionSupport.Model.IsChanges = true;
                SessionSupport.RefreshStreamInputContracts(SessionSupport.Model.SelectedEditSession);

                if (selectedColumnOfInterest == null) { return; }

                if (selectedColumnOfInterest.IsAddNew)
                {
                    SessionSupport.LoadPreProcessTransformWindow(this);
                }
            }
        }

        public void LoadSavedColumnOfInterest(ColumnOfInterest columnOfInterest)
        {
            // Restores a saved selection without setting IsChanges, refreshing contracts or
            // opening the transform window.
            selectedColumnOfInterest = columnOfInterest;
        }

        public void AddColumnOfInterest(ColumnOfInterest columnOfInterest)
        {
            // The new column is appended, then the add-new entry is removed and appended again so
            // that it stays last. Example: [A, AddNew] plus B gives [A, B, AddNew].
            AvailableColumnsOfInterest.Add(columnOfInterest);
            var addNewColumn = AvailableColumnsOfInterest.FirstOrDefault(c => c.IsAddNew);
            AvailableColumnsOfInterest.Remove(addNewColumn);
            AvailableColumnsOfInterest.Add(addNewColumn);
        }

        public void SelectColumnOfInterest(ColumnOfInterest columnOfInterest)
        {
            // For list contracts the column's own IsSelected setter sets IsChanges and refreshes
            // contracts. For single contracts the SelectedColumnOfInterest setter does the same
            // and may open the transform window.
            if (IsList)
            {
                columnOfInterest.IsSelected = true;
            }
            else
            {
                SelectedColumnOfInterest = columnOfInterest;
            }
        }
    }
}

/*
 * Holds the editable state for a model's input parameters: its name, description, parameter file
 * path, parameter models and the input streams that feed it. LoadInputStreams builds the column
 * list from the project schema, marks the saved columns as selected and rebuilds the ordered
 * stream list from them. AddInputStream and RemoveInputStream then change that ordered list one
 * entry at a time. Each change raises OrderedInputStreamsString by hand, because the joined text
 * is computed and has no notification of its own.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.Models.Session;
using DataStudio.Support;

namespace DataStudio.Models.LabelExplorer
{
    public class EditModelParametersModel : ObservableContent
    {
        public ObservableCollection<InputContractParameterModel> ParameterModels { get; set; } =
            new ObservableCollection<InputContractParameterModel>();
        public ObservableCollection<InputStream> AvailableColumns { get; set; } = new ObservableCollection<InputStream>();
        /// <summary>
        /// Stream names in the order the model takes them, rebuilt by LoadInputStreams and changed
        /// by AddInputStream and RemoveInputStream.
        /// </summary>
        public ObservableCollection<string> OrderedInputStreams { get; set; } = new ObservableCollection<string>();

        private string description;
        /// <summary>
        /// The setter also raises HasDescription, so anything bound to it updates whenever the text
        /// changes.
        /// </summary>
        public string Description
        {
            get => description; 
            set
            {
                description = value;
                OnPropertyChanged("Description");
                OnPropertyChanged("HasDescription");
            }
        }

        private string name;
        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool HasDescription => !string.IsNullOrEmpty(Description);

        private string parametersJsonFilePath;

        public string ParametersJsonFilePath
        {
            get => parametersJsonFilePath;
            set
            {
                parametersJsonFilePath = value;
                OnPropertyChanged("ParametersJsonFilePath");
            }
        }

        public ContractParameterDao ColumnInputContractDefinition { get; set; }


        /// <summary>
        /// Example: streams "A" and "B" give "A, B"; an empty list gives an empty string.
        /// </summary>
        public string OrderedInputStreamsString => string.Join(", ", OrderedInputStreams);

        /// <summary>
        /// Saved columns are matched by exact text against the schema, and their order is not kept:
        /// with schema A, B, C and saved C, A, the ordered list becomes A, C.
        /// </summary>
        public void LoadInputStreams(List<string> savedColumns)
        {
            AvailableColumns.Clear();

            // A null or empty list counts as no saved selection.
            var isSavedColumnProvided = savedColumns?.Count > 0;

            var projectSchema = ProjectExplorerSupport.GetProjectSchema();
            foreach (var unhighlightedLabel in projectSchema)
            {
                var selected = false;
                if (isSavedColumnProvided)
                {
                    selected = savedColumns.Contains(unhighlightedLabel);
                }
                
                var columnText = new InputStream
                {
                    Text = unhighlightedLabel,
                    IsSelected = selected
                };
                AvailableColumns.Add(columnText);
            }

            // When nothing matched, for example saved columns missing from the schema, the first
            // schema column is selected so at least one stream exists; an empty schema leaves
            // nothing selected.
            if (!AvailableColumns.Any(s => s.IsSelected))
            {
                var first = AvailableColumns.FirstOrDefault();
                if (first != null)
                {
                    first.IsSelected = true;
                }
            }
            
            // Rebuilt from scratch, so streams added earlier by AddInputStream are dropped.
            OrderedInputStreams.Clear(); 
            foreach (var columnText in AvailableColumns.Where(s => s.IsSelected == true))
            {
                OrderedInputStreams.Add(columnText.Text);
            }
            OnPropertyChanged("OrderedInputStreamsString");
        }

        /// <summary>
        /// Duplicates are not checked, so adding a name twice lists it twice in the joined text.
        /// </summary>
        public void AddInputStream(string inputStreamToAdd)
        {
            OrderedInputStreams.Add(inputStreamToAdd);
            OnPropertyChanged("OrderedInputStreamsString");
        }

        /// <summary>
        /// Only the first matching entry is removed; a name not in the list leaves it unchanged.
        /// </summary>
        public void RemoveInputStream(string inputStreamToRemove)
        {
            OrderedInputStreams.Remove(inputStreamToRemove);
            OnPropertyChanged("OrderedInputStreamsString");
        }
    }
}

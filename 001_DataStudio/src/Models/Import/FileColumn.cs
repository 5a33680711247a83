/*
 * Holds one source-file column for the import screen, with a label for selection lists and
 * observable flags for mapping, selection, renaming and validation errors. The setters raise
 * change notifications, editing RenameColumn clears this column's error, and changing IsSelected
 * clears the schema error on the shared import model.
 */
namespace DataStudio.Models.Import
{
    using DataStudio.Common.Utilities;

    public class FileColumn : ObservableContent
    {
        private bool isMapped;
        private string renameColumn;
        private bool isSelected;
        private string errorText;

        public int ColumnIndex { get; set; }

        public string ColumnName { get; set; }

        public string ColumnSelectDisplay
        {
            get
            {
                if (string.IsNullOrEmpty(ColumnName))
                {
                    // A null or empty name shows a resource placeholder in angle brackets, so
                    // column 3 reads "(3) <…>" rather than "(3) Name".
                    return $"({ColumnIndex}) <{Properties.Resources.ImportHeaderEmptyText}>";
                }

                return $"({ColumnIndex}) {ColumnName}";
            }
        }

        public bool IsMapped
        {
            get { return isMapped; }
            set
            {
                isMapped = value;
                OnPropertyChanged("IsMapped");
            }
        }

        public string RenameColumn
        {
            get { return renameColumn; }
            set
            {
                renameColumn = value;
                // This goes through the ErrorText setter, which also raises IsError, so a rename
                // clears the shown error.
                ErrorText = "";
                OnPropertyChanged("RenameColumn");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                // This writes through a static path, so any column's selection change clears the
                // schema error for the whole import.
                Support.ImportSupport.ImportModel.SetupSchemaErrorText = "";
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsError
        {
            get
            {
                if (!string.IsNullOrEmpty(ErrorText))
                {
                    return true;
                }

                return false;
            }
        }

        public string ErrorText
        {
            get { return errorText; }
            set
            {
                errorText = value;
                OnPropertyChanged("ErrorText");
                // IsError is computed from ErrorText and has no setter, so its notification must
                // be raised here.
                OnPropertyChanged("IsError");
            }
        }
    }
}
